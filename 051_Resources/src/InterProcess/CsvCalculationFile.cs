using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Resources;
using Microsoft.SqlServer.Server;
using System.Xml;
using Opc.Ua;
using System.CodeDom;
using System.Security;
using CsvHelper.Configuration.Attributes;
using CsvHelper;
using CsvHelper.TypeConversion;
using System.Globalization;
using System.Xml.Linq;
using Licensing;
using Resources.Extensions;
using CommonInterfaces;
using System.Reflection;

namespace Resources.InterProcess
{
    /// <summary>
    /// This class enables to instruct the Datapool to build a calculation or user item with the help of Named Expressions.
    /// The OPC Expert UA Server Datapool will automatically build the items.
    /// Further, the Datapool Plug-in provides a Bridge object within the OPC Expert UA Server address space
    /// that enables external tools to receive this csv file from the Datapool.
    /// </summary>
    public class CsvCalculationFile
    {
        /// <summary>
        /// Ignore this for serializing, as it is only used for removal and insertion operations.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Ignore]
        private static string s_calculation_id_preffix = "Calculation.";

        /// <summary>
        /// The complete OPC Item address of this calculation. May be also the alias, if ReferToAlias flag was set.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Ignore]
        public string Server { get; set; }

        /// <summary>
        /// The name of the Calculation item, that the datapool will create.
        /// The name is what you will find in the 'Calculations' Branch the address space of the 'OPC Expert UA Server'.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        public string Name { get; set; }

        /// <summary>
        /// The data type of the Calculation. This typically is a System type and is restricted to all values accepted by the
        /// OPC Expert UA Server Datapool ...Arithmetic expression parser: The values of DataType are restricted to all datatypes
        /// used by RpnParserLite.CalcVariableDef.DataType. 
        /// The type must only resolve the SystemName, so for time it would be System.DateTime only Datetime is also OK.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        public string DataType { get; set; }

        /// <summary>
        /// Ignore this, we don't use it at all.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        public string Path { get; set; }

        /// <summary>
        /// The actual formula that the datapool will use during calculation. This is using the RPN parser syntax.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        public string Formula { get; set; }

        /// <summary>
        /// As calculations are an array of logical operations, this delay sets the update rate, i.e. the delay between
        /// iterations.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [CsvHelper.Configuration.Attributes.Name("Update Rate")]
        public int UpdateRate { get; set; } = 1000;

        /// <summary>
        /// The type cache that is used to keep track of the last parsed data type.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Ignore]
        private Type m_datatype = null;

        /// <summary>
        /// Flag to restrict the type parsing operations to execute them once per session.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Ignore]
        private bool m_get_datatype_done = false;

        /// <summary>
        /// Default constructor for the class type. The writer and reader for serialization and deserialization routines
        /// will find and invoke it. 
        /// </summary>
        public CsvCalculationFile() { }

        /// <summary>
        /// The method tries to find the datatype from the literal string value stored in the class member.
        /// If a literal string value exists, the method performs a one-time string resolutions to System datatype instance and
        /// stores information inside the class. Any subsequent calls to this method will not try to parse the literal value again
        /// but return the result from the class member instance instead.
        /// </summary>
        /// <returns></returns>
        public Type GetDatatype()
        {
            // The result is computed only once. Changing DataType afterwards does not change what
            // this method returns.
            if (!m_get_datatype_done)
            {
                try
                {
                    // DataType is stored without the "System." namespace, for example "Int32" or
                    // "String", so the prefix is added back. The lookup ignores case, so
                    // "datetime" resolves to System.DateTime. Names that do not resolve give null,
                    // and because the done flag is set in finally, that null is cached too.
                    m_datatype = Type.GetType("System." + this.DataType, false, true);
                }
                catch (Exception exc) { }
                finally { m_get_datatype_done = true; };
            }
            return m_datatype;
        }

        /// <summary>
        /// Create an XML string from this CSV file definition. We utilize this in the 'Add' as well as 'Remove' methods
        /// of the OPC Expert UA Server to forward the user interfaces csv files definitions to the Datapool.
        /// </summary>
        /// <returns>String representation in XML of this csv file definition.</returns>
        public string SerializeToXml()
        {
            StringBuilder xmlString = new StringBuilder();
            try
            {
                // XmlWriter.Create writes an XML declaration into the builder. If serialization
                // fails, the error is logged and an empty or partial string is returned, not an
                // exception.
                using (var writer = XmlWriter.Create(xmlString))
                {
                    var serializer = new XmlSerializer(typeof(CsvCalculationFile));
                    serializer.Serialize(writer, this);
                }
            }
            catch (XmlException xmlExc)
            {
                // Handle some class derivation exceptions that occurred while serializing our csv file to XML - 
                // You may implement your own Debug output logging here:
                Debugging.LogTrace.WriteError("XML Error occurred: " + xmlExc.ToString());
            }
            catch (Exception exc)
            {
                // Handle some other exceptions that occurred while serializing our csv file to XML - 
                // You may implement your own Debug output logging here:
                Debugging.LogTrace.WriteError("General Exception occurred: " + exc.ToString());
            }
            return xmlString.ToString();
        }


        /// <summary>
        /// Try to parse an XML string that represents an CsvCalculationFile. If unsuccessfull, we return null as @result.
        /// This method internally calls into the ParseXml method and catches any exception it throws.
        /// </summary>
        /// <param name="xml">The XML string to parse the CsvCalculationFile from.</param>
        /// <param name="result">
        /// This is the referenced CsvCalculationFile on output. We set it to null if parsing failed or to an actual instance if
        /// it succeeded.
        /// </param>
        /// <returns>True if parsing was successfull - i.e. 'result' contains an actual instance of CsvCalculationFile, else false.</returns>
        public static bool TryParseXml(string xml, out CsvCalculationFile result)
        {
            result = null;
            try
            {
                result = CsvCalculationFile.ParseXml(xml);
            }
            catch (Exception)
            {
                // Swallow all exceptions, always return false and "result" set to null.
                return false;
            }
            // A document that deserializes to another type makes "as" yield null, so this returns
            // false without throwing.
            return result != null;
        }

        /// <summary>
        /// Try to parse an XML string that represents an CsvCalculationFile.
        /// If unsuccessfull, we return null as @result. 
        /// This method throws any exception that occurs during parsing to the caller unhandled.
        /// </summary>
        /// <param name="xml">The XML string to parse the CsvCalculationFile from.</param>
        /// <returns>The parsed instance of CsvCalculationFile or null.</returns>
        public static CsvCalculationFile ParseXml(string xml)
        {
            // The string is parsed into an XDocument first, so malformed XML throws an
            // XmlException before the serializer runs.
            var document = XDocument.Parse(xml);
            using (var reader = document.CreateReader())
            {
                var serializer = new XmlSerializer(typeof(CsvCalculationFile));
                return serializer.Deserialize(reader) as CsvCalculationFile;
            }
        }

        /// <summary>
        /// Create a new CSV file representation from the current member values of an EVirtualItem like MathMLItem, DynamicSyncGroup or EVirtualItem.
        /// </summary>
        /// <param name="item">The EVirtualItem to serialize into a CSV file.</param>
        /// <returns>New CSV file instance.</returns>
        public static CsvCalculationFile Parse(EVirtualItem item)
        {
            // The path is always null for items created from an EVirtualItem.
            return Create(name: item.UserFriendlyName, expression: item.OriginalExpression, datatype: item.Properties.DataType, rate: item.Properties.UpdateRate, path: null);
        }

        /// <summary>
        /// Create a new ItemCalculation instance from the given values.
        /// If the parameter "datatype"'s value is null, it will be defaulted to a string.
        /// </summary>
        /// <param name="name">The item name within the address space of the datapool.</param>
        /// <param name="expression">The literal expression of the calculation.</param>
        /// <param name="datatype">The datatype of that calculation, may be null and defaulted to string then.</param>
        /// <returns></returns>
        public static CsvCalculationFile Create(string name, string expression, Type datatype = null, int rate = 1000, string path = null)
        {
            // Only the short type name is kept, for example "Int32", which GetDatatype later
            // prefixes with "System.". A null type becomes "String".
            return Create(name, expression, datatype == null ? typeof(string).Name : datatype.Name, rate, path);
        }

        /// <summary>
        /// Create a new ItemCalculation instance from the given values.
        /// If the parameter "datatype"'s value is null, it will be defaulted to a string.
        /// </summary>
        /// <param name="name">The item name within the address space of the datapool.</param>
        /// <param name="expression">The literal expression of the calculation.</param>
        /// <param name="datatype">The datatype of that calculation, may be null and defaulted to string then.</param>
        /// <returns></returns>
        public static CsvCalculationFile Create(string name, string expression, string datatype = null, int rate = 1000, string path = null)
        {
            CsvCalculationFile csv = new CsvCalculationFile()
            {
                DataType = datatype == null ? typeof(string).Name : datatype,
                Name = name,
                Formula = expression,
                UpdateRate = rate,
                Path = path,
            };
            return csv;
        }

        /// <summary>
        /// Create a new instance of CsvCalculationFile from the given computer item.
        /// </summary>
        /// <param name="computer">The target computer item.</param>
        /// <returns></returns>
        public static CsvCalculationFile CreatePingCalculation(EComputer computer)
        {
            string name = GetPingIdentifier(computer);
            string formula = GetPingFormula(computer);
            return Create(name: name, expression: formula, datatype: typeof(int), rate: 1000, path: null);
        }

        /// <summary>
        /// Create a new instance of CsvCalculationFile from the given computer item.
        /// If the port parameter's value is -1, we use the computer's MonitorPort instead of the given one.
        /// </summary>
        /// <param name="computer">The target computer item.</param>
        /// <param name="port">The target port to test.</param>
        /// <returns></returns>
        public static CsvCalculationFile CreateMonitorCalculation(EComputer computer, int port = -1)
        {
            string name = GetMonitorIdentifier(computer);
            string formula = GetMonitorFormula(computer, port);
            return Create(name: name, expression: formula, datatype: typeof(int), rate: 1000, path: null);
        }

        private static string TrimCalculationName(string name)
        {
            // The trimming should not happen here, but its important that we trim out the Calculation. preffix (and the computer) before adding it to Calculations.csv
            // we need to do that this being only a single instance of Calculations.csv and the Name field only containing the ItemBrowsePath (starting where the 'Calculations' branch is root).
            // Trim unwanted characters
            if (name.StartsWith(s_calculation_id_preffix))
            {
                name = name.Remove(0, s_calculation_id_preffix.Length);
            }
            return name;
        }

        /// <summary>
        /// This method generates the Calculation identifier from the given csv file item, i.e. add the "Calculation." prefix
        /// if its not already contained in the Name field.
        /// </summary>
        /// <param name="item">The target csv file.</param>
        /// <returns>The Calculation identifier.</returns>
        public static string GetCalculationIdentifier(CsvCalculationFile item)
        {
            return GetCalculationIdentifier(item.Name);
        }

        /// <summary>
        /// This method generates the Calculation identifier (if necessary) from the given csv file item's name, i.e. add the "Calculation." prefix
        /// if its not already contained in the Name field.
        /// </summary>
        /// <param name="item">The target csv file's name.</param>
        /// <returns>The Calculation identifier.</returns>
        public static string GetCalculationIdentifier(string name)
        {
            // The prefix check is case sensitive. A name that is already prefixed is returned
            // unchanged, so calling this twice does not give "Calculation.Calculation.". A null
            // name throws.
            if (name.StartsWith(s_calculation_id_preffix))
            {
                return name;
            }
            return s_calculation_id_preffix + name;
        }

        /// <summary>
        /// This method generates the Calculation identifier from the given resource item, i.e. append its server url and description
        /// and for UAItems the item identifier as well:
        /// If the items server is an UAServer: ${Resource.UserFriendlyName} ${UAServer.Url} ${UAServer.Description} ${UAItem.ItemIdentifier}
        /// otherwise: ${Resource.UserFriendlyName} ${EServer.Server}
        /// </summary>
        /// <param name="resource">The target Resource.</param>
        /// <returns>The Calculation identifier.</returns>
        public static string GetCalculationIdentifier(Resource resource)
        {
            if (resource is EItem item)
            {
                // REST API item itself may be a calculation
                if (item is RestApiItem restItem)
                {
                    return restItem.ApiBrowsePath;
                }
                else if (resource.ReferToAlias && !string.IsNullOrEmpty(resource.Alias))
                {
                    return resource.Alias;
                }
                // CommonInterfaces does not seem to work properly, we need our own way
                else if (item.Server.Url.ToLower().EndsWith("/OpcExpert".ToLower()))
                {
                    string identifier = item.GetItemIdentifier();
                    if (identifier.Contains("ns=3;s="))
                    {
                        return item.GetItemIdentifier().Replace("ns=3;s=", string.Empty);
                    }
                    return item.GetItemIdentifier().Replace(string.Format("ns={0};s=", 2), string.Empty);
                }
                else if (CommonInterfaces.Interfaces.IsExpertURL(item.Server.Url))
                {
                    return item.BrowsePath;
                }
                else
                {
                    // Items from other servers are identified as "ProgID->ItemIdentifier", which
                    // keeps the same item name on different servers distinct.
                    return String.Format("{0}->{1}", item.Server.ProgID, Extensions.Extensions.GetItemIdentifier(item));
                }
            }
            // Resources that are not items are identified by their alias alone, which may be null.
            return resource.Alias;
        }

        /// <summary>
        /// Generate a 'Monitor' calculation identifier from the given computer, i.e. use the computers user friendly name 
        /// and and attach the port.
        /// The pattern is ${Computer.UserFriendlyName} Monitor(Port ${Computer.MonitorPort}).
        /// </summary>
        /// <param name="computer">The target EComputer</param>
        /// <returns>A string identifier that resolves to the calculation.</returns>
        public static string GetMonitorIdentifier(EComputer computer)
        {
            return string.Format("{0} Monitor(Port {1})", computer.UserFriendlyName, computer.MonitorPort);
        }

        /// <summary>
        /// This method generates the Calculation identifier from the given computer item, i.e. append its server 'User Friendly Name' property 
        /// and ' Ping'.
        /// </summary>
        /// <param name="computer">The target computer.</param>
        /// <returns>The Ping Calculation identifier.</returns>
        public static string GetPingIdentifier(EComputer computer)
        {
            return computer.UserFriendlyName + " Ping";
        }

        /// <summary>
        /// Create a UAItem (User Item) reference under the root node: "Local / Data / OPC Expert UA" 
        /// and emulate the behavior as if a browse of the OPC Expert UA Server would return it. The new item is then
        /// filled with update-rate and formula.
        /// Note, that calling this does *not* create a new calculation within the datapool, but only returns a item reference
        /// that emulates the Calculation as if it was originated from a browse of the OPC Expert UA Server.
        /// </summary>
        /// <param name="parent">The parent item i.e. the context to use to create the new UAItem object.</param>
        /// <param name="item">The original calculation item definition.</param>
        /// <returns></returns>
        public static UAItem CreateCalculationReference(Resource parent, CsvCalculationFile item)
        {
            // Emulate the creation of a calculation item from a browse of the OPC Expert UA Server.
            // Add the parser formula and datatype or the item as they would look like in a Browse situation.
            UAItem unknown = CreateCalculationReference(parent, item.Name);
            // Only the update rate is copied onto the reference. Formula and data type are not set
            // here.
            unknown.Properties.UpdateRate = item.UpdateRate;
            return unknown;
        }

        /// <summary>
        /// Create a UAItem (User Item) reference under the root node: "Local / Data / OPC Expert UA" 
        /// and emulate the behavior as if a browse of the OPC Expert UA Server would return it. The new item is then
        /// filled with update-rate and formula.
        /// Note, that calling this does *not* create a new calculation within the datapool, but only returns a item reference
        /// that emulates the Calculation as if it was originated from a browse of the OPC Expert UA Server.
        /// </summary>
        /// <param name="parent">The parent item i.e. the context to use to create the new UAItem object.</param>
        /// <param name="item">The name of the calculation item.</param>
        /// <returns></returns>
        public static UAItem CreateCalculationReference(Resource parent,string name)
        {
            string calculationIdentifier = GetCalculationIdentifier(name);
            return UAServerHelper.CreateItemReference(parent, calculationIdentifier, name);
        }

        /// <summary>
        /// This method generates the Monitor Calculation formula from the given computer item, i.e.
        /// evaluate as "Pingport(\"${Computer.Alias or Computer.UserFriendlyName}\", ${Computer.MonitorPort or port}"
        /// </summary>
        /// <param name="computer">The target computer.</param>
        /// <param name="port">The target port to test. If this is -1, we use the 'MonitorPort' of the computer item instead.</param>
        /// <returns>The Monitor Calculation expression with the "Pingport" identifier.</returns>
        public static string GetMonitorFormula(EComputer computer, int port = -1)
        {
            // A negative port means the computer's MonitorPort is used. Example: Alias "plc1" with
            // MonitorPort 502 gives Pingport("plc1", 502). A null alias falls back to
            // UserFriendlyName, but an empty alias is used as it is.
            return string.Format("Pingport(\"{0}\", {1})", computer.Alias == null ? computer.UserFriendlyName : computer.Alias, port < 0 ? computer.MonitorPort : port);
        }

        /// <summary>
        /// This method generates the Calculation formula from the given computer item, i.e.
        /// evaluate as "Ping(\"${Computer.Alias or Computer.UserFriendlyName}\")"
        /// </summary>
        /// <param name="computer">The target computer.</param>
        /// <returns>The Calculation formula with the "Ping" identifier.</returns>
        public static string GetPingFormula(EComputer computer)
        {
            // Example: Alias "plc1" gives Ping("plc1"). A null alias falls back to
            // UserFriendlyName.
            return "Ping(\"" + (computer.Alias == null ? computer.UserFriendlyName : computer.Alias) + "\")";
        }

        /// <summary>
        /// This method infers from the configured location of the OpcExpertSettings.dll, where our expected location 
        /// of the Calculations csv is for sure.
        /// </summary>
        /// <param name="filename">The filename in our settings directory we'd like to use.</param>
        /// <returns></returns>
        public static string GetCSVPath(string filename = "Calculations")
        {
            // CodeBase is a file URI. The UriBuilder and UnescapeDataString steps turn it into a
            // local path, and escaped characters such as %20 become plain characters again.
            string executingPath = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(executingPath);
            string path = Uri.UnescapeDataString(uri.Path);
            string directory = System.IO.Path.GetDirectoryName(path);
            // The directory is moved up twice, once to the folder of the assembly and once to its
            // parent. The Settings folder is expected beside the folder that holds the assembly.
            directory = System.IO.Path.GetDirectoryName(directory);   // Can't find it in ($path)/..
            // ".csv" is added unless the name already ends with it, so "Calculations" becomes
            // "Calculations.csv". The check is case sensitive, so "X.CSV" becomes "X.CSV.csv".
            var combined = System.IO.Path.Combine(directory, "Settings", filename + (filename.EndsWith(".csv") ? string.Empty : ".csv"));
            return combined;
        }

        /// <summary>
        /// This method removes all calculation entries from the given file. The name used fro comparison is the raw 'Name' field within the CSV file
        /// and not the trimmed or prefixed identifier which added by GetCalculationIdentifier(CsvCalculationFile).
        /// </summary>
        /// <param name="path">The path to the target CSV file.</param>
        /// <param name="item">The target item used for its 'Name' field.</param>
        /// <returns>True if successfull.</returns>
        public static bool DeleteFromCSV(string path, CsvCalculationFile item)
        {
            return DeleteFromCSV(path, item.Name);
        }

        /// <summary>
        /// This method removes all calculation entries from the given file.
        /// </summary>
        /// <param name="path">The path to the target CSV file.</param>
        /// <param name="name">The name of the calculation in the target file.</param>
        /// <returns>True if successfull.</returns>
        public static bool DeleteFromCSV(string path, string name)
        {
            try
            {
                // A file that does not exist holds no entry to remove, so the call counts as a
                // success.
                if (!File.Exists(path))
                {
                    return true;
                }

                // Read existing .csv file into the list
                List<CsvCalculationFile> csvs = new List<CsvCalculationFile>();
                // If reading the file fails, the method returns false and the file is left as it
                // is.
                try
                {
                    using (var streamReader = new StreamReader(path))
                    {
                        using (var csvReader = new CsvReader(streamReader, CultureInfo.InvariantCulture))
                        {
                            csvs.AddRange(csvReader.GetRecords<CsvCalculationFile>());
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                // Rows are matched on the raw Name field. A leading "Calculation." is removed
                // first, so "Calculation.Tank1" and "Tank1" both remove the row named "Tank1".
                name = TrimCalculationName(name);

                // Remove any calculation with that name from the list
                List<CsvCalculationFile> levelupdate = new List<CsvCalculationFile>();
                // Matches are gathered into a separate list first because removing from csvs while
                // enumerating it would throw. Every row with a duplicate name is removed.
                foreach (CsvCalculationFile entry in csvs)
                {
                    if (entry.Name == name)
                    {
                        levelupdate.Add(entry);
                    }
                }
                foreach (CsvCalculationFile delete in levelupdate)
                {
                    csvs.Remove(delete);
                }

                // Write updated .csv file back to the location
                using (var streamWriter = new StreamWriter(path))
                {
                    using (var csvWriter = new CsvWriter(streamWriter, CultureInfo.InvariantCulture))
                    {
                        csvWriter.WriteRecords(csvs);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method updates a single entry in the given file. The original we are looking for is typically the Name field of the CsvCalculationFile
        /// and not an identifier. Note that we replace all identifiers internally with GetCalculationIdentifier(CsvCalculationFile).
        /// </summary>
        /// <param name="path">The path to the target csv file.</param>
        /// <param name="original">The (Name) field of the original Csv file definition as an CsvCalculationFile instance.</param>
        /// <param name="item">The new values to write into the file</param>
        /// <returns>True if successfull.</returns>
        public static bool UpdateInCSV(string path, string original, CsvCalculationFile item)
        {
            return UpdateInCSV(path, original, item.Name, item.Formula, item.DataType, item.UpdateRate);
        }

        /// <summary>
        /// This method updates a single entry in the given file. The original we are looking for is typically the Name field of the CsvCalculationFile
        /// and not an identifier. Note that we replace all identifiers internally with GetCalculationIdentifier(CsvCalculationFile).
        /// </summary>
        /// <param name="path">The path to the target csv file.</param>
        /// <param name="original">The (Name) field of the original Csv file definition as an CsvCalculationFile instance.</param>
        /// <param name="name">The new (or old) name.</param>
        /// <param name="expression">The new (or old) calculation expression.</param>
        /// <param name="datatype">The new (or old) data type.</param>
        /// <param name="rate">The new (or old) update-rate.</param>
        /// <returns>True if successfull.</returns>
        public static bool UpdateInCSV(string path, string original, string name, string expression, Type datatype, int rate)
        {
            return UpdateInCSV(path, original, name, expression, datatype.Name, rate);
        }

        /// <summary>
        /// This method updates a single entry in the given file. The original we are looking for is typically the Name field of the CsvCalculationFile
        /// and not an identifier. Note that we replace all identifiers internally with GetCalculationIdentifier(CsvCalculationFile).
        /// </summary>
        /// <param name="path">The path to the target csv file.</param>
        /// <param name="original">The (Name) field of the original Csv file definition as an CsvCalculationFile instance.</param>
        /// <param name="name">The new (or old) name.</param>
        /// <param name="expression">The new (or old) calculation expression.</param>
        /// <param name="datatype">The new (or old) data type.</param>
        /// <param name="rate">The new (or old) update-rate.</param>
        /// <returns>True if successfull.</returns>
        public static bool UpdateInCSV(string path, string original, string name, string expression, string datatype, int rate)
        {
            try
            {
                // The settings directory is created first so the StreamWriter below can create the
                // file on a first run.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));

                // Read existing .csv file into the list
                List<CsvCalculationFile> csvs = new List<CsvCalculationFile>();
                if (File.Exists(path))
                {
                    // As in the other methods, a read failure returns false and leaves the file as
                    // it is.
                    try
                    {
                        using (var streamReader = new StreamReader(path))
                        {
                            using (var csvReader = new CsvReader(streamReader, CultureInfo.InvariantCulture))
                            {
                                csvs.AddRange(csvReader.GetRecords<CsvCalculationFile>());
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                // Invert trim under certain circumstances - if we receive a condition that compares with a full item 
                // browsepath (i.e. Datapool tries to map a newly arrived calculation from the bridge with an existing one in its csv 
                // inventory) - we need to invert our trimming again.
                if (original.StartsWith("ns=3;s="))
                {
                    original = original.Replace("ns=3;s=", string.Empty);
                }
                else if (original.StartsWith(string.Format("ns={0};s=", 2)))
                {
                    original = original.Replace(string.Format("ns={0};s=", 2), string.Empty);
                }

                // Select any calculation with that name from the list and update its values.
                foreach (CsvCalculationFile entry in csvs)
                {
                    // Entries are matched by their prefixed identifier ("Calculation." + Name),
                    // and original is prefixed the same way. Every matching entry is overwritten, not only the
                    // first. Example: an original of "ns=2;s=Calculation.Tank1" is cut to
                    // "Calculation.Tank1" above, and it then matches a row whose Name is "Tank1".
                    if (GetCalculationIdentifier(entry) == GetCalculationIdentifier(original))
                    {
                        entry.Name = name;
                        entry.Formula = expression;
                        entry.DataType = datatype;
                        entry.UpdateRate = rate;
                    }
                }

                // Write updated .csv file back to the location
                using (var streamWriter = new StreamWriter(path))
                {
                    using (var csvWriter = new CsvWriter(streamWriter, CultureInfo.InvariantCulture))
                    {
                        csvWriter.WriteRecords(csvs);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// This method writes a single EVirtualItem entry into the given .CSV file. If one with the same name already exists within the target CSV file,
        /// it will be replaced! The return value contains a list of all unique identifiers, in this case only one.
        /// </summary>
        /// <param name="path">The target path to the Calculations.csv file.</param>
        /// <param name="item">The item to write/replace.</param>
        /// <returns></returns>
        public static List<string> WriteToCSV(string path, EVirtualItem item)
        {
            return WriteToCSV(path, new List<EVirtualItem>() { item });
        }
        /// <summary>
        /// This method writes a list of EVirtualItem entries into the given .CSV file. If one with the same name already exists within the target CSV file,
        /// it will be replaced! The return value contains a list of all unique identifiers, e.g. including the computer - but not the server identifier.
        /// </summary>
        /// <param name="path">The target path to the Calculations.csv file.</param>
        /// <param name="items">The list of items to write/replace.</param>
        /// <returns></returns>
        public static List<string> WriteToCSV(string path, List<EVirtualItem> items)
        {
            List<CsvCalculationFile> csvs = new List<CsvCalculationFile>();
            foreach (EVirtualItem item in items)
            {
                CsvCalculationFile csv = CsvCalculationFile.Parse(item);
                csvs.Add(csv);
            }
            return WriteToCSV(path, csvs);
        }

        /// <summary>
        /// This method writes a single item into the given .CSV file. The given item is internally transformed into a CsvCalculationFile instance
        /// by calling CsvCalculationFile.Create. If one with the same name already exists within the target CSV file,
        /// it will be replaced! The return value contains a list of all unique identifiers, in this case only one.
        /// </summary>
        /// <param name="path">The target path to the Calculations.csv file.</param>
        /// <param name="name">The name part of the item write/replace.</param>
        /// <param name="expression">The expression of the item write/replace.</param>
        /// <param name="datatype">The type of the item write/replace.</param>
        /// <returns></returns>
        public static List<string> WriteToCSV(string path, string name, string expression, Type datatype, int rate)
        {
            var csv = CsvCalculationFile.Create(name, expression, datatype, rate);
            return WriteToCSV(path, csv);
        }

        /// <summary>
        /// This method writes a single CSV file entry into the given .CSV file. If one with the same name already exists within the target CSV file,
        /// it will be replaced! The return value contains a list of all unique identifiers, in this case only one.
        /// </summary>
        /// <param name="path">The target path to the Calculations.csv file.</param>
        /// <param name="item">The item to write/replace.</param>
        /// <returns></returns>
        public static List<string> WriteToCSV(string path, CsvCalculationFile item)
        {
            return WriteToCSV(path, new List<CsvCalculationFile>() { item });
        }

        /// <summary>
        /// This method writes a list of CSV file entries into the given .CSV file. If one with the same name already exists within the target CSV file,
        /// it will be replaced! The return value contains a list of all unique identifiers, e.g. including the computer - but not the server identifier.
        /// </summary>
        /// <param name="path">The target path to the Calculations.csv file.</param>
        /// <param name="items">The list of items to write/replace.</param>
        /// <returns></returns>
        public static List<string> WriteToCSV(string path, List<CsvCalculationFile> items)
        {
            // The identifiers are worked out before any file access. They are the return value,
            // and they are also the keys used to drop existing rows.
            List<string> ids = new List<string>();
            foreach (CsvCalculationFile item in items)
            {
                ids.Add(CsvCalculationFile.GetCalculationIdentifier(item));
            }

            // This call sits outside the try, so an invalid path or an IO error here reaches the
            // caller, and so does any failure inside the try.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            try
            {
                // Read existing .csv file into the list
                List<CsvCalculationFile> csvs = new List<CsvCalculationFile>();
                if (File.Exists(path))
                {
                    // If the existing file cannot be read, or cannot be read in full, the error
                    // reaches the caller and the file is left as it is.
                    try
                    {
                        using (var streamReader = new StreamReader(path))
                        {
                            using (var csvReader = new CsvReader(streamReader, CultureInfo.InvariantCulture))
                            {
                                csvs.AddRange(csvReader.GetRecords<CsvCalculationFile>());
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                // Now add the new item (or create a new list if there is no existing list.
                // Remove any with that name from the list so we can clobber the entry into it.
                foreach (CsvCalculationFile entry in csvs.ToList())
                {
                    string entryIdentifier = CsvCalculationFile.GetCalculationIdentifier(entry);
                    if (ids.Contains(entryIdentifier))
                    {
                        // If we found an entry that is to be added with that name.
                        csvs.Remove(entry);
                    }
                }

                // Now add the new items, we need to replace them in an update operation.
                csvs.AddRange(items);

                // Write updated .csv file back to the location
                using (var streamWriter = new StreamWriter(path))
                {
                    using (var csvWriter = new CsvWriter(streamWriter, CultureInfo.InvariantCulture))
                    {
                        csvWriter.WriteRecords(csvs);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return ids;
        }
    }


    public class UAServerCalculationManager
    {
        private static Dictionary<string, UAServer> m_server = new Dictionary<string, UAServer>();

        private static Dictionary<UAServer, UABranch> m_calculation_branches = new Dictionary<UAServer, UABranch>();

        private static Dictionary<string, UAItem> m_calculation_methods = new Dictionary<string, UAItem>();

        private static bool IsSuccessFull(IList<object> result)
        {
            if (result == null) return false;
            // A call counts as successful only when the last output argument is the boolean true.
            // An empty list or a non-bool last value counts as failure.
            return result.LastOrDefault() is bool b && b;
        }

        /// <summary>
        /// Some constant strings for the method names.
        /// </summary>
        public struct CalculationMethods
        {
            /// <summary>
            /// Identifier for the Add Method.
            /// This needs to be the full (unique) name of the method object, which is '${Branch Object Name}/${Method Object Name}'.
            /// </summary>
            public const string Add = "_Calculations.Add Calculation";

            /// <summary>
            /// Identifier for the Edit Method.
            /// This needs to be the full (unique) name of the method object, which is '${Branch Object Name}/${Method Object Name}'.
            /// </summary>
            public const string Edit = "_Calculations.Edit Calculation";

            /// <summary>
            /// Identifier for the Remove Method.
            /// This needs to be the full (unique) name of the method object, which is '${Branch Object Name}/${Method Object Name}'.
            /// </summary>
            public const string Remove = "_Calculations.Remove Calculation";
        };

        /// <summary>
        /// Get the server identifier build from the given computer and server identifiers.
        /// </summary>
        /// <param name="computer">The target computer.</param>
        /// <param name="server">The target server.</param>
        /// <returns>Server identifier string as ${Computer} "." ${Server}.</returns>
        private static string GetServerIdentifier(string computer, string server)
        {
            return computer + "." + server;
        }

        /// <summary>
        /// Get the item identifier build from the given computer, server and item identifiers.
        /// </summary>
        /// <param name="computer">The target computer.</param>
        /// <param name="server">The target server.</param>
        /// <param name="item">The target item.</param>
        /// <returns>Item identifier string as ${Computer} "." ${Server} "." ${Item}.</returns>
        private static string GetItemIdentifier(string computer, string server, string item)
        {
            return GetServerIdentifier(computer, server) + "." + item;
        }

        /// <summary>
        /// Get an UAServer instance for the datapool located in the given computer.
        /// If the given server identifier already exists in our lookup cache, we re-use it, otherwise we create a new UAServer instance.
        /// Default value for the computer name is "localhost", which we translate into 'Environment.MachineName'.
        /// </summary>
        /// <param name="computer">The target computer.</param>
        /// <returns>UAServer instance to the datapool.</returns>
        private static UAServer GetDatapoolUAServer(string computer = "localhost")
        {
            // "localhost" is changed to the machine name so that a local server and the same
            // server named by machine name share one cache key.
            if (computer == "localhost")
            {
                computer = Environment.MachineName;
            }

            // The cache is keyed per computer as "computer.OPC Expert UA Server". Servers in it
            // are created once and never removed.
            var server = GetServerIdentifier(computer, "OPC Expert UA Server");
            if (!m_server.ContainsKey(server))
            {
                m_server[server] = UAServerHelper.CreateDatapool(computer: computer);
            }
            return m_server[server];
        }

        /// <summary>
        /// Get an UAServer instance for the datapool located on the same server as the given resource.
        /// </summary>
        /// <param name="resource">The target resource which points to a datapool instance.</param>
        /// <returns>The datapool instance.</returns>
        private static UABranch GetCalculationBranch(Resource resource = null)
        {
            return GetCalculationsBranch(GetResourceUAServer(resource));
        }

        /// <summary>
        /// Get the branch to the 'Calculations' located in the given server.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <returns>Instance of the target Server.</returns>
        public static UABranch GetCalculationsBranch(UAServer server)
        {
            if (!m_calculation_branches.ContainsKey(server))
            {
                // The Calculations branch is addressed by a string node id in namespace 2, without
                // browsing. One branch object is cached per server instance.
                ReferenceDescription calculations = new ReferenceDescription()
                {
                    NodeId = new ExpandedNodeId("_Calculations", 2), // Do not use IdType.String4
                    BrowseName = new QualifiedName("Calculations"),
                    DisplayName = new LocalizedText("Calculations")
                };
                m_calculation_branches[server] = new UABranch(server, calculations);
            }
            return m_calculation_branches[server];
        }

        /// <summary>
        /// Get the server from any resource. Provided in one outlet rather than having it 5 times in a row 
        /// (field, item, branch, sibling, server)
        /// </summary>
        /// <param name="resource">The target resource.</param>
        /// <returns>The EServer instance of the target.</returns>
        public static EServer GetResourceServer(Resource resource)
        {
            switch (resource)
            {
                case EServer server:
                    return server;

                case EBranch branch:
                    return branch.Server;

                case EItem item:
                    return item.Server;
            }
            return null;
        }

        /// <summary>
        /// Get the UAServer instance from any resource. Provided in one outlet rather than having it 5 times in a row 
        /// (field, item, branch, sibling, server)
        /// </summary>
        /// <param name="resource">The target resource.</param>
        /// <returns>The UAServer instance of the target.</returns>
        public static UAServer GetResourceUAServer(Resource resource)
        {
            if (resource is UAServer uaServer)
            {
                return uaServer;
            }

            EServer server = GetResourceServer(resource);
            switch (server)
            {
                case UAServer uasServer:
                    return uasServer;
            }

            return null;
        }

        // We use the datapool to receive exact copies of our CSV file to ensure we don't produce side-effects
        // when we are plugged in, but the calculations might not be copied exatly into our CSV file.
        /// <summary>
        /// Check the OPC Expert Server whether an item with the given name exists inside the integrated datapool.
        /// </summary>
        /// <param name="name">The name of the calculation to find.</param>
        /// <param name="resource">The resource item whose parent address space is to be searched.</param>
        /// <returns></returns>
        public static bool CalculationItemExists(string name, Resource resource = null)
        {
            if (String.IsNullOrEmpty(name))
            {
                // Both null and empty names are rejected. Exceptions raised in the lookup itself
                // are caught below and give false.
                throw new ArgumentNullException("Parameter \"name\" cannot be an empty string.");
            }
            try
            {
                UABranch calculations = GetCalculationBranch(resource);
                string identifier = CsvCalculationFile.GetCalculationIdentifier(name);
                // Child items may be keyed either by their full node id in namespace 2 or by the
                // bare identifier, so both keys are tried before browsing. Example: the name
                // "Tank1" gives the key "ns=2;s=Calculation.Tank1".
                if (calculations.Items.TryGetValue(string.Format("ns={0};s={1}", 2, identifier), out EItem item))
                {
                    // Important. Even if the Name field is set correctly, we may not define calculations on pre-existing non-calculated OPC-Items.
                    var uaItem = item as UAItem;
                    // A found item that is a UAItem without a formula is a plain item, not a
                    // calculation, so it does not count. A non-UA item counts as existing.
                    if (uaItem != null && !uaItem.HasFormula())
                    {
                        return false;
                    }
                    return true;
                }
                else if (calculations.Items.TryGetValue(identifier, out EItem referItem))
                {
                    // Important. Even if the Name field is set correctly, we may not define calculations on pre-existing non-calculated OPC-Items.
                    var uaItem = referItem as UAItem;
                    if (uaItem != null && !uaItem.HasFormula())
                    {
                        return false;
                    }
                    return true;
                }
                // If neither key is in the cache, the branch is browsed and its children are
                // compared by BrowsePath. An item found only this way counts only if it has a
                // formula.
                calculations.Browse();
                foreach (EItem childItem in calculations.Items.Values)
                {
                    if (childItem is UAItem uaItem && uaItem.BrowsePath == identifier)
                    {
                        return uaItem.HasFormula();
                    }
                }

            }
            catch (Exception exc) { /* return false afterwards. */}
            return false;
        }

        /// <summary>
        /// Create an item to query the 'Calculations' server for everything related to the Calculations branch.
        /// The returned UAItem belongs to the branch located within UAServer 'server'.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <returns>Instance of an UAItem that can be used to issue UAServer/UAWriter/UABranch methods.</returns>
        public static UAItem GetAddCalculationItem(UAServer server)
        {
            // Method items are cached per computer path, server description and method name, so
            // each server keeps its own method reference.
            var methodId = GetItemIdentifier(server.Computer.BrowsePath, server.Description, CalculationMethods.Add);
            if (!m_calculation_methods.ContainsKey(methodId))
            {
                var parent = GetCalculationsBranch(server);
                m_calculation_methods[methodId] = UAServerHelper.CreateItemReference(parent, CalculationMethods.Add, "Add Calculation");
            }
            return m_calculation_methods[methodId];
        }

        /// <summary>
        /// Add the given calculation to our datapool instance within the OpcExpert UA Server Computers Address space.
        /// This method will use the Add Calculation Method of the Calculations branch of the OPC Expert UA Server.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <param name="item">The definition item.</param>
        /// <returns></returns>
        public static IList<object> AddToCalculationsBranch(UAServer server, CsvCalculationFile item)
        {
            var method = GetAddCalculationItem(server);
            // By convention, if Server is not connected, ask user to connect.
            if (!method.Server.Connected)
            {
                method.Server.Connect();
            }

            var statement = item.SerializeToXml();

            // The definition goes to the server as a single XML string argument.
            return (method.Server as UAServer).CallMethod(method.Parent, method, new object[] { statement });
        }

        /// <summary>
        /// Add the given calculation to our datapool instance within the OpcExpert UA Server Computers Address space.
        /// This method will use the Add Calculation Method of the Calculations branch of the OPC Expert UA Server.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <param name="item">The definition item.</param>
        /// <returns></returns>
        public static bool TryAddCalculation(UAServer server, CsvCalculationFile item, out IList<object> result)
        {
            result = null;
            try
            {
                result = AddToCalculationsBranch(server, item);
            }
            catch (Exception exc) 
            { 
                return false; 
            }
            return IsSuccessFull(result);
        }

        /// <summary>
        /// Create an item to query the 'Calculations' server for everything related to the Calculations branch.
        /// The returned UAItem belongs to the branch located within UAServer 'server'.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <returns>Instance of an UAItem that can be used to issue UAServer/UAWriter/UABranch methods.</returns>
        public static UAItem GetRemoveCalculationItem(UAServer server)
        {
            var methodId = GetItemIdentifier(server.Computer.BrowsePath, server.Description, CalculationMethods.Remove);
            if (!m_calculation_methods.ContainsKey(methodId))
            {
                var parent = GetCalculationsBranch(server);
                m_calculation_methods[methodId] = UAServerHelper.CreateItemReference(parent, CalculationMethods.Remove, "Remove Calculation");
            }
            return m_calculation_methods[methodId];
        }

        /// <summary>
        /// Remove the given calculation by identifier from our datapool instance within the OpcExpert UA Server Computers Address space.
        /// This method will use the Remove Calculation Method of the Calculations branch of the OPC Expert UA Server.
        /// </summary>
        /// <param name="item">The definition item.</param>
        /// <returns></returns>
        public static IList<object> RemoveFromCalculationsBranch(UAServer server, string item)
        {
            var method = GetRemoveCalculationItem(server);
            // By convention, if Server is not connected, ask user to connect.
            if (!method.Server.Connected)
            {
                method.Server.Connect();
            }

            return (method.Server as UAServer).CallMethod(method.Parent, method, new object[] { item });
        }

        /// <summary>
        /// Convenience method to remove a Calculation by UAItem ... familiar for our plugin use case. The method will deduce the correct identifier internally.
        /// </summary>
        /// <param name="item">The target item to remove. This item will not be removed from the OPC Client, only the OPC Expert UA Server.</param>
        /// <param name="result">The result of the remove operation invoked on the OPC Expert UA Server.</param>
        /// <returns>True if successfull, false if not.</returns>
        public static bool TryRemoveCalculation(UAItem item, out IList<object> result)
        {
            // The identifier is built from the UAItem resource, not from a Name, so an alias or a
            // node id is used depending on the item.
            var id = CsvCalculationFile.GetCalculationIdentifier(item);
            return TryRemoveCalculation(item.Server as UAServer, id, out result);
        }

        /// <summary>
        /// Convenience method to remove a Calculation by its CsvCalculationFile instance ... familiar for our plugin use case. The method will deduce the correct identifier internally.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <param name="item">The definition item to remove.</param>
        /// <param name="result">The result of the remove operation invoked on the OPC Expert UA Server.</param>
        /// <returns>True if successfull, false if not.</returns>
        public static bool TryRemoveCalculation(UAServer server, CsvCalculationFile item, out IList<object> result)
        {
            var id = CsvCalculationFile.GetCalculationIdentifier(item);
            return TryRemoveCalculation(server, id, out result);
        }

        /// <summary>
        /// Remove the given calculation from our datapool instance within the OpcExpert UA Server Computers Address space.
        /// This method will use the Remove Calculation Method of the Calculations branch of the OPC Expert UA Server.
        /// No parsing or specific validation is done, only an identifier string is forwared to that call.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <param name="item">The definition item.</param>
        /// <returns></returns>
        public static bool TryRemoveCalculation(UAServer server, string item, out IList<object> result)
        {
            result = null;
            try
            {
                result = RemoveFromCalculationsBranch(server, item);
            }
            catch (Exception exc) 
            { 
                return false; 
            }
            return IsSuccessFull(result);
        }

        /// <summary>
        /// Create an item to query the 'Calculations' server for everything related to the Calculations branch.
        /// The returned UAItem belongs to the branch located within UAServer 'server'.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <returns>Instance of an UAItem that can be used to issue UAServer/UAWriter/UABranch methods.</returns>
        public static UAItem GetEditCalculationItem(UAServer server)
        {
            var methodId = GetItemIdentifier(server.Computer.BrowsePath, server.Description, CalculationMethods.Edit);
            if (!m_calculation_methods.ContainsKey(methodId))
            {
                var parent = GetCalculationsBranch(server);
                m_calculation_methods[methodId] = UAServerHelper.CreateItemReference(parent, CalculationMethods.Edit, "Edit Calculation");
            }
            return m_calculation_methods[methodId];
        }

        /// <summary>
        /// Edit the given calculation by identifier within our datapool instance of the OpcExpert UA Server's Computers Address space.
        /// This method will use the Edit Calculation Method of the Calculations branch of the OPC Expert UA Server to edit its values.
        /// The item reference passed in is necessary to be able to address that Datapool instance which matches the UAItem that calls this method.
        /// </summary>
        /// <param name="item">The reference item to the OpcExpert UA Server's datapool we want to invoke a method over.</param>
        /// <param name="file">The new calculation item file info.</param>
        /// <returns>The result of the edit method call.</returns>
        public static IList<object> EditFromCalculationsBranch(UAItem item, CsvCalculationFile file)
        {
            var method = GetEditCalculationItem(item.Server as UAServer);
            // By convention, if Server is not connected, ask user to connect.
            if (!method.Server.Connected)
            {
                method.Server.Connect();
            }

            var statement = file.SerializeToXml();

            // The server picks the calculation to edit by the item's BrowsePath, and the new
            // definition goes along as XML.
            return (method.Server as UAServer).CallMethod(method.Parent, method, new object[] { item.BrowsePath, statement });
        }

        /// <summary>
        /// Edit the given calculation by identifier within our datapool instance of the OpcExpert UA Server's Computers Address space.
        /// This method will use the Edit Calculation Method of the Calculations branch of the OPC Expert UA Server to edit its values.
        /// </summary>
        /// <param name="item">The reference item to the OpcExpert UA Server's datapool we want to invoke a method over.</param>
        /// <param name="name">The name of the Calculation, e.g. the formula identifier.</param>
        /// <param name="expression">The actual calculation expression/formula.</param>
        /// <param name="type">The data type to use for the new calculation.</param>
        /// <param name="update_rate">How often to run the calculation.</param>
        /// <returns>True if successfull, false if not.</returns>
        public static bool TryEditCalculation(UAItem item, string name, string expression, string type, int update_rate, out IList<object> result)
        {
            // A null type defaults to "String" through Create, and the path is always null.
            return TryEditCalculation(item, CsvCalculationFile.Create(name, expression, type, update_rate), out result);
        }

        /// <summary>
        /// Edit the given calculation by identifier within our datapool instance of the OpcExpert UA Server's Computers Address space.
        /// This method will use the Edit Calculation Method of the Calculations branch of the OPC Expert UA Server to edit its values.
        /// </summary>
        /// <param name="item">The reference item to the OpcExpert UA Server's datapool we want to invoke a method over.</param>
        /// <param name="csv">The new calculation item file info.</param>
        /// <returns>True if successfull, false if not.</returns>
        public static bool TryEditCalculation(UAItem item, CsvCalculationFile csv, out IList<object> result)
        {
            result = null;
            try
            {
                result = EditFromCalculationsBranch(item, csv);
            }
            catch (Exception exc) 
            { 
                return false; 
            }
            return IsSuccessFull(result);
        }
    }

    public class UAServerCsvMethodManager
    {
        private static Dictionary<UAServer, UABranch> m_bridge_branches = new Dictionary<UAServer, UABranch>();

        private static Dictionary<string, UAItem> m_bridge_methods = new Dictionary<string, UAItem>();

        /// <summary>
        /// Some constant strings for the method names.
        /// </summary>
        public struct CsvMethods
        {
            /// <summary>
            /// Identifier for the Get CSV File Method.
            /// This needs to be the full (unique) name of the method object, which is '${Branch Object Name}/${Method Object Name}'.
            /// </summary>
            public const string Get = "Setup Information.GetCSVData";
        };

        /// <summary>
        /// Get the 'Setup Information' branch located within UAServer 'server'.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <returns>Instance of an UABranch that can be used to issue UAServer/UAWriter/UABranch methods.</returns>
        public static UABranch GetSetupInformationBranch(UAServer server)
        {
            if (!m_bridge_branches.ContainsKey(server))
            {
                // The Setup Information branch is addressed directly by its string node id in
                // namespace 2, and one branch is cached per server.
                ReferenceDescription setup = new ReferenceDescription()
                {
                    NodeId = new ExpandedNodeId("Setup Information", 2), // Do not use IdType.String4
                    BrowseName = new QualifiedName("Setup Information"),
                    DisplayName = new LocalizedText("Setup Information")
                };
                m_bridge_branches[server] = new UABranch(server, setup);
            }
            return m_bridge_branches[server];
        }

        /// <summary>
        /// Create an item to query the 'Setup Information' branch for the CSV data.
        /// The returned UAItem belongs to the branch located within UAServer 'server'.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <returns>Instance of an UAItem that can be used to issue UAServer/UAWriter/UABranch methods.</returns>
        public static UAItem GetGetCSVDataItem(UAServer server)
        {
            // The cache key is built from the computer path, server description and method name,
            // so each server keeps its own method item.
            var methodId = server.Computer.BrowsePath + "." + server.Description + "." + CsvMethods.Get;
            if (!m_bridge_methods.ContainsKey(methodId))
            {
                var setup = GetSetupInformationBranch(server);
                m_bridge_methods[methodId] = UAServerHelper.CreateItemReference(setup, CsvMethods.Get, "GetCSVData");
            }
            return m_bridge_methods[methodId];
        }

        /// <summary>
        /// Get the CSV file used by the Datapool to create its items.
        /// </summary>
        /// <param name="method">The method item to use, could just be anything.</param>
        /// <returns>CSV file response</returns>
        public static string GetCsvDataMethodCall(UAItem method)
        {
            // By convention, if Server is not connected, ask user to connect.
            if (!method.Server.Connected)
            {
                method.Server.Connect();
            }
            StringBuilder builder = new StringBuilder();
            string header = string.Empty;
            int index = 0;
            IList<object> result = null;
            // The first call always uses index 0, and later calls follow the index the server
            // hands back in result[1]. The loop ends once that index is zero or less, or when the
            // call returns null.
            do
            {
                result = GetCsvDataMethodCall(method, index);
                if (result == null)
                {
                    break;
                }
                string response = result[0] as string;
                if (response != null)
                {
                    // Each chunk is split at the first line break only, so tokens[0] is the CSV
                    // header row and tokens[1] is everything after it. The first chunk is kept
                    // whole, with its header, and later chunks drop their repeated header. A later
                    // chunk with no line break in it would have no tokens[1], and the indexer
                    // would throw.
                    string[] tokens = response.Split(new string[] { System.Environment.NewLine }, 2, StringSplitOptions.None);
                    if (String.IsNullOrEmpty(header))
                    {
                        header = tokens[0];
                        builder.Append(response);
                    }
                    else
                    {
                        builder.Append(tokens[1]);
                    }
                }
                // result[1] carries the index of the next chunk. If it is zero, negative or not an
                // int, index keeps its old value, and the loop goes on only while that value is
                // above zero. A server that returns the same positive index again keeps this loop
                // running.
                if (result[1] is int q)
                {
                    index = q;
                }
            }
            while (index > 0);
            return builder.ToString();
        }

        /// <summary>
        /// Get the CSV file used by the Datapool to create its items.
        /// </summary>
        /// <param name="method">The method item to use, could just be anything.</param>
        /// <returns>CSV file response</returns>
        public static IList<object> GetCsvDataMethodCall(UAItem method, int index)
        {
            // By convention, if Server is not connected, ask user to connect.
            if (!method.Server.Connected)
            {
                method.Server.Connect();
            }

            return (method.Server as UAServer).CallMethod(method.Parent, method, new object[] { index });
        }

        /// <summary>
        /// Get the CSV file used by the Datapool to create its items.
        /// </summary>
        /// <param name="server">The target server.</param>
        /// <returns>CSV file response</returns>
        public static IList<object> GetCsvDataMethodCall(UAServer server, int index)
        {
            var method = GetGetCSVDataItem(server);
            return GetCsvDataMethodCall(method, index);
        }

        /// <summary>
        /// Get the CSV file used by the Datapool to create its items.
        /// </summary>
        /// <returns>CSV file content</returns>
        public static string GetCsvData(UAServer server)
        {
            return GetCsvData(server, 0);
        }

        /// <summary>
        /// Get the CSV file used by the Datapool to create its items.
        /// </summary>
        /// <returns>CSV file content</returns>
        public static string GetCsvData(UAServer server, int index)
        {
            StringBuilder builder = new StringBuilder();
            string header = String.Empty;
            IList<object> result = null;
            // The loop starts from the caller's index and keeps asking for chunks until the server
            // reports an index of zero or less. If the start index is above 0, the first chunk
            // returned still counts as the header chunk and is appended whole.
            do
            {
                result = UAServerCsvMethodManager.GetCsvDataMethodCall(server, index);
                if (result == null)
                {
                    break;
                }
                string response = result[0] as string;
                if (response != null)
                {
                    // The split works the same way as in the UAItem overload. The header row of
                    // the first chunk is kept, and for later chunks only the text after the first
                    // Environment.NewLine is appended.
                    string[] tokens = response.Split(new string[] { System.Environment.NewLine }, 2, StringSplitOptions.None);
                    if (String.IsNullOrEmpty(header))
                    {
                        header = tokens[0];
                        builder.Append(response);
                    }
                    else
                    {
                        builder.Append(tokens[1]);
                    }
                }
                if (result[1] is int q)
                {
                    index = q;
                }
            }
            while (index > 0);
            return builder.ToString();
        }
    }
}
