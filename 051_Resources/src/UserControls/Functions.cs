/*
 * Supplies helper types for the tree and property-grid UI, and turns CSV or SpreadsheetML item
 * lists into simulation XML. CSV rows become ItemXML records keyed by header names. GenerateXML
 * reads them from a file named on the command line, orders them by a path built from the Computer,
 * ProgID and Path columns, and writes nested Branch elements with Item leaves under a
 * SimulationDevice root. XmlSpreadSheetReader flattens worksheet rows into comma-separated text,
 * either to a CSV file or, through ReadStream, straight into ItemXML records passed to
 * Functions.LoadFromItemXML. The other types give tree-node sorting, highlighting and clipboard
 * helpers, a drop-down date editor, a data-type picker, and string constants for element and
 * attribute names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Globalization;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using Resources;
using System.ComponentModel;
using System.Drawing.Design;
using EasyModbus;
using Resources.InterProcess_Resources;

namespace Resources.UserControls
{
    /// <summary>
    /// Orders tree nodes by ElementType first, then by name, comparing a numeric tail after the
    /// last '-' as a number. Example: "Tag-2" and "Tag-10" split into ["Tag","2"] and ["Tag","10"].
    /// The prefixes match and both tails parse, so 2 &lt; 10 puts Tag-2 first, where a plain string
    /// comparison would put Tag-10 first.
    /// </summary>
    public class  NodeSorter : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {                    
            XmlTreeNode _x = x as XmlTreeNode;
            XmlTreeNode _y = y as XmlTreeNode;

            try
            {
                // Type order wins outright; names are only looked at on a tie.
                var result = _x.ElementType.CompareTo(_y.ElementType);

                if (result == 0)
                {
                    var strX = _x.Name.Split('-');
                    var strY = _y.Name.Split('-');

                    // The numeric rule applies only when both names have the same number of '-'
                    // parts, and at least two. "A-1" against "A-B-2" falls through to the plain
                    // name comparison.
                    if (strX.Count() > 1 && strY.Count() > 1 && strX.Count() == strY.Count())
                    {
                        var textMatch = true;
                        // Every part except the last must match exactly; one mismatch keeps
                        // textMatch false for the rest of the loop.
                        for (int i = 0; i < strX.Count() - 1; i++)
                        {
                            textMatch &= strX[i] == strY[i];
                        }

                        if (textMatch && int.TryParse(strX[strX.Count() - 1], out int numX) && int.TryParse(strY[strY.Count() - 1], out int numY))
                        {
                            result = numX.CompareTo(numY);
                        }
                    }
                }

                // Reached when the types tie and either the numeric rule did not apply or its
                // numbers were equal. For example, "A-01" and "A-1" both parse to 1 and are then
                // ordered by text.
                if (result == 0)
                {
                    result = _x.Name.CompareTo(_y.Name);
                }

                return result;
            }
            catch(Exception ex)
            {
                // Any exception is logged and ordering falls back to comparing names alone,
                // without the type comparison.
                Functions.WriteLog(ex);
                return _x.Name.CompareTo(_y.Name);
            }
        }
    }

    /// <summary>
    /// With both flags true, a property grid shows a drop-down limited to these type names and
    /// rejects typed text outside the list.
    /// </summary>
    public class DataTypeStringConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new List<string>
            {
                "Byte", "Char", "Boolean", "DateTime", "Decimal", "Double", "Int16", "Int32", "Int64", "Object", "SByte", "Float", "String", "UInt16", "UInt32", "UInt64"
            });
        }
    }

    /// <summary>
    /// Property-grid editor that drops down a spin-style DateTimePicker. It writes the chosen time
    /// back as a string in the format below, not as a DateTime.
    /// </summary>
    public class TimePickerEditor : UITypeEditor
    {
        private System.Windows.Forms.Design.IWindowsFormsEditorService editorService;
        /// <summary>
        /// One picker is kept per editor instance, so when an incoming value cannot be parsed the
        /// picker still shows the previously chosen time.
        /// </summary>
        private DateTimePicker picker = new DateTimePicker();
        private string time;
        /// <summary>
        /// The separators are quoted so ':' is not replaced by the current culture's time
        /// separator, which keeps text such as "2020-01-02T03:04:05" readable by TryParseExact
        /// below.
        /// </summary>
        private string format = "yyyy'-'MM'-'dd'T'HH':'mm':'ss";

        public TimePickerEditor()
        {
            picker.Format = DateTimePickerFormat.Custom;
            picker.CustomFormat = format;
            picker.ShowUpDown = true;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without an IWindowsFormsEditorService (no provider, or no such service), the value
            // is returned unchanged and no picker is shown.
            if (provider != null)
            {
                editorService = provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService)) as System.Windows.Forms.Design.IWindowsFormsEditorService;
            }
            if (editorService != null)
            {
                if (value == null)
                {
                    time = System.DateTime.Now.ToString(format);
                }
                else
                {
                    // A DateTime is formatted directly. Other values are parsed with the current
                    // culture and reformatted, and text that does not parse is kept as it is.
                    time = value is DateTime dateValue ? dateValue.ToString(format)
                        : DateTime.TryParse(value.ToString(), out DateTime textValue) ? textValue.ToString(format) : value.ToString();
                }
                // The range check keeps the assignment from throwing, since DateTimePicker.Value
                // refuses dates outside MinDate and MaxDate. A failed parse or check leaves the
                // picker on its current value.
                if (DateTime.TryParseExact(time, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedTime)
                    && parsedTime >= picker.MinDate && parsedTime <= picker.MaxDate)
                {
                    picker.Value = parsedTime;
                }
                // Blocks until the drop-down closes; the picker's value is then read back whether
                // or not the user changed it.
                editorService.DropDownControl(picker);
                value = picker.Value.ToString(format);
            }
            return value;
        }
    }

    /// <summary>
    /// Type names used by GenerateXML as XML element names; they match keys in Element's ranking
    /// table.
    /// </summary>
    public class ElementTypes
    {
        //OPC Elements
        public static string Item
        {
            get
            {
                return "Item";
            }
        }
        public static string Branch
        {
            get
            {
                return "Branch";
            }
        }
        public static string Server
        {
            get
            {
                return "Server";
            }
        }
        public static string Computer
        {
            get
            {
                return "Computer";
            }
        }
        public static string SimulationDevice
        {
            get
            {
                return "SimulationDevice";
            }
        }
    }

    /// <summary>
    /// Turns one CSV row into a dictionary of attributes keyed by header name, plus a derived Path,
    /// ComputerID and ProgID.
    /// </summary>
    class ItemXML
    {
        public string Path { get; set; }
        private string _rootPath = "";
        /// <summary>
        /// Reads the Name attribute. It exists only if the row had a Name column (after renaming)
        /// or ProcessName copied it from ItemID.
        /// </summary>
        public string Name { get { return _attributes["Name"]; } }
        public string Root
        {
            get { return _rootPath; }
            set { _rootPath = value; }
        }
        public string ComputerID { get; set; }
        public string ProgID { get; set; }
        /// <summary>
        /// Set only by the three-argument constructor; the other constructors leave it null.
        /// </summary>
        public string Type { get; private set; }
        private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        public Dictionary<string, string> Attributes
        {
            get
            {
                return _attributes;
            }
        }
        private string[] _header;
        private char _columnDelimiter = ',';
        /// <summary>
        /// Joins Computer, ProgID and Path into the tree path; GenerateXML later splits paths on
        /// the same delimiter.
        /// </summary>
        private string _itemDelimiter = "->";

        public ItemXML(string[] header, string line)
        {
            _header = header;
            ProcessAttributes(line);
        }
        /// <summary>
        /// Chains to the two-argument constructor, so attributes are processed before Type is set.
        /// </summary>
        public ItemXML(string[] header, string line, string type)
        : this(header, line)
        {
            Type = type;
        }
        /// <summary>
        /// Used by GenerateXML.OpenFile so rows split on the delimiters given on the command line
        /// instead of the defaults ',' and "-&gt;".
        /// </summary>
        public ItemXML(string[] header, string line, char columnDelimiter, string itemDelimiter)
        {
            _header = header;
            _columnDelimiter = columnDelimiter;
            _itemDelimiter = itemDelimiter;
            ProcessAttributes(line);
        }

        private void ProcessAttributes(string line)
        {
            try
            {
                // Cells are split on the column delimiter and outer quotes are trimmed. A
                // delimiter inside a quoted cell still splits it, so later values shift one column.
                var values = line.Split(_columnDelimiter).ToList().Select(item => item.Trim('"')).ToArray();
                // The "Source ..." headers are renamed inside the caller's array, so every row
                // sharing that array sees the short names. After the first row, the switch matches
                // nothing.
                for (int i = 0; i < _header.Length; i++)
                {
                    switch (_header[i])
                    {
                        case "Source Item ID":
                            _header[i] = "ItemID";
                            break;
                        case "Source Item Name":
                            _header[i] = "Name";
                            break;
                        case "Source Item Location":
                            _header[i] = "Path";
                            break;
                        case "Source DataType":
                            _header[i] = "DataType";
                            break;
                        case "Source Computer":
                            _header[i] = "Computer";
                            break;
                        case "Source ProgID":
                            _header[i] = "ProgID";
                            break;
                        default:
                            break;
                    }
                }
                // Values pair with header columns by position. Extra values past the header are
                // ignored, missing trailing values leave those keys absent, and a repeated header
                // name keeps its first value.
                for (int i = 0; i < values.Count(); i++)
                {

                    if(i < _header.Count() && !Attributes.ContainsKey(_header[i]))
                        Attributes.Add(_header[i], values[i]);
                }
                // Name must be filled before ProcessPath runs. Both methods read only the
                // dictionary, not the raw values passed in.
                ProcessName(values);
                ProcessPath(values);
            }
            catch(Exception ex)
            {
                // A failure is logged, and the item keeps whatever attributes were added before
                // it, so callers still receive a partly filled row.
                Functions.WriteLog(ex);
            }
        }

        private void ProcessItemID(string[] line)
        {
            var _itemID = _header.Contains("Source Item ID") ? line[Array.IndexOf(_header, "Source Item ID")] : string.Format("{0}.{1}", Path, Name);
            _attributes.Add("ItemID", _itemID);
        }

        private void ProcessName(string[] line)
        {
            // An existing Name column always wins. With neither Name nor ItemID, the item has no
            // name.
            if (!Attributes.ContainsKey("Name") && Attributes.ContainsKey("ItemID"))
            {
                Attributes.Add("Name", Attributes["ItemID"]);
            }
        }

        private void ProcessDataType(string[] line)
        {
            var _dataType = _header.Contains("Source DataType") ? line[Array.IndexOf(_header, "Source DataType")] : "System.String";
            _attributes.Add("DataType", _dataType);
        }

        private void ProcessValue(string[] line)
        {
            var _value = _header.Contains("Value") ? line[Array.IndexOf(_header, "Value")] : "";
            _attributes.Add("Value", _value);
        }

        /// <summary>
        /// Builds "Computer-&gt;ProgID-&gt;Path" from whichever columns exist, joined by the item
        /// delimiter ("-&gt;" by default). For example Computer
        /// "PC1", ProgID "Sim.1" and Path "A.B" give "PC1-&gt;Sim.1-&gt;A.B". With no Computer
        /// column the path starts with "-&gt;".
        /// </summary>
        private void ProcessPath(string[] line)
        {
            string _path = "";
            // Each part is added only when its column exists, and ComputerID and ProgID stay null
            // when their columns are absent. With none of the three columns, Path is the empty
            // string.
            if (Attributes.ContainsKey("Computer"))
            {
                ComputerID = Attributes["Computer"];
                _path +=  Attributes["Computer"];
            }

            if (Attributes.ContainsKey("ProgID"))
            {
                ProgID = Attributes["ProgID"];
                _path += String.Format("{0}{1}", _itemDelimiter, Attributes["ProgID"]);
            }

            if (Attributes.ContainsKey("Path"))
            {
                _path += String.Format("{0}{1}", _itemDelimiter, Attributes["Path"]);
            }
            Path = _path;
        }
        private void ProcessWriteable(string[] line)
        {
            var _writeable = _header.Contains("Writeable") ? line[Array.IndexOf(_header, "Writeable")] : "True";

            _attributes.Add("Writeable", _writeable);
        }
        private void ProcessDescription(string[] line)
        {
            var _description = _header.Contains("Description") ? line[Array.IndexOf(_header, "Description")] : String.Format("{0} is type {1}", _attributes["UserFriendlyName"],_attributes["DataType"]);

            _attributes.Add("Description", _description);
        }
    }

    /// <summary>
    /// Command-line converter that reads a CSV file named in the arguments and writes it as a
    /// SimulationDevice XML tree. A missing or wrong input file is logged to a file rather than
    /// thrown.
    /// </summary>
    class GenerateXML
    {
        private bool _noGUI = false;
        private char _argDelimiter = ':';
        private string _inputFile;
        private string _outputFile;
        private string _outputDefault = "SimulationCache.xml";
        private string _itemDelimiterDefault = "->";
        private string _IDdelimiterDefault = ".";
        private static char _columnDelimiterDefault = ',';
        private bool _pathGenerated = false;
        /// <summary>
        /// These delimiters are static because the static OpenFile reads them. ParseArguments must
        /// run first or the defaults apply, and the values carry over to later calls in the same
        /// process.
        /// </summary>
        private static char _columnDelimiter = ',';
        private static string _itemDelimiter = "->";
        private static string _IDdelimiter = ".";
        private static string _branchElement = "Branch";
        private string _logFileName = "GenerateXML.log";
        /// <summary>
        /// Static and never cleared, so each later WriteLogFile writes the messages from earlier
        /// instances again.
        /// </summary>
        private static List<string> _logfile = new List<string>();


        /// <summary>
        /// Argument keys; each argument has the form Key or Key:Value.
        /// </summary>
        public class ArgumentOptions
        {
            public static string NoGUI
            {
                get
                {
                    return "NoGUI";
                }
            }
            public static string Input
            {
                get
                {
                    return "InputFile";
                }
            }
            public static string Output
            {
                get
                {
                    return "OutputFile";
                }
            }
            public static string ColDel
            {
                get
                {
                    return "ColumnDelimiter";
                }
            }
            public static string ItemDel
            {
                get
                {
                    return "ItemDelimiter";
                }
            }
            public static string IDDelimiter
            {
                get
                {
                    return "IDDelimiter";
                }
            }
            public static string GenerateIDbyPath
            {
                get
                {
                    return "GeneratedIDByPath";
                }
            }
        }

        /// <summary>
        /// All work happens on construction: parse, convert only if a valid input path was
        /// accepted, then append the log. A bad input therefore still produces a log entry but no
        /// XML.
        /// </summary>
        public GenerateXML(string[] args)
        {
            ParseArguments(args);

            if(!String.IsNullOrEmpty(_inputFile))
            {
                WriteXML(OpenFile(_inputFile), _outputFile);
            }

            WriteLogFile(_logFileName);
        }
        

        /// <summary>
        /// Matches only the bare argument "NoGUI". "NoGUI:true" would not count here, though
        /// ParseArguments would still set _noGUI for it.
        /// </summary>
        public static bool NoGUI(string[] args)
        {
            foreach(var arg in args)
            {
                if(arg == ArgumentOptions.NoGUI)
                {
                    return true;
                }
            }

            return false;
        }

        private void Log(string message)
        {
            _logfile.Add(message);
        }

        private void WriteLogFile(string path)
        {
            // Opens the log in append mode, so each run adds a timestamped block to the same file.
            using (var writer = new StreamWriter(path, true))
            {
                writer.WriteLine("Log created: {0}", DateTime.Now.ToString());
                _logfile.ForEach(log => writer.WriteLine(log));
            }
        }

        public void ParseArguments(string[] args)
        {
            var argDict = new Dictionary<string, string>();
            foreach(var arg in args)
            {
                // Splits on the first ':' only, so "InputFile:C:\data.csv" gives key "InputFile"
                // and value "C:\data.csv". An argument with no ':' gets an empty value, and a
                // repeated key makes Dictionary.Add throw.
                var argLine = arg.Split(new char[] { _argDelimiter }, 2);

                var _argVal = argLine.Count() == 1 ? "" : argLine[1];
                argDict.Add(argLine[0], _argVal);
            }

            _noGUI = argDict.ContainsKey(ArgumentOptions.NoGUI);

            _outputFile = argDict.ContainsKey(ArgumentOptions.Output) ? argDict[ArgumentOptions.Output] : _outputDefault;

            // _inputFile stays unset unless the file exists and its extension is exactly ".csv" (a
            // case-sensitive match). An unset path is what skips the conversion in the
            // constructor.
            if (argDict.ContainsKey(ArgumentOptions.Input))
            {
                if (!File.Exists(argDict[ArgumentOptions.Input]))
                {
                    Log(String.Format("Error: {0} file does not exist.", argDict[ArgumentOptions.Input]));
                }
                else if(Path.GetExtension(argDict[ArgumentOptions.Input]) != ".csv")
                {
                    Log(String.Format("Error: {0} extension incorrect, input file must be CSV file type.", argDict[ArgumentOptions.Input]));
                }
                else
                {
                    _inputFile = argDict[ArgumentOptions.Input];
                }
            }
            else
            {
                Log("Error: Could not find InputFile parameter.");
            }

            // char.Parse needs exactly one character, so "ColumnDelimiter:;" works but an empty or
            // longer value throws.
            _columnDelimiter = argDict.ContainsKey(ArgumentOptions.ColDel) ? char.Parse(argDict[ArgumentOptions.ColDel]) : _columnDelimiterDefault;
            _itemDelimiter = argDict.ContainsKey(ArgumentOptions.ItemDel) ? argDict[ArgumentOptions.ItemDel] : _itemDelimiterDefault;
            _IDdelimiter = argDict.ContainsKey(ArgumentOptions.IDDelimiter) ? argDict[ArgumentOptions.IDDelimiter] : _IDdelimiterDefault;
            _pathGenerated = argDict.ContainsKey(ArgumentOptions.GenerateIDbyPath);
        }

        /// <summary>
        /// The first line is the header, and every later line becomes one ItemXML sharing that same
        /// header array.
        /// </summary>
        public static List<ItemXML> OpenFile(string path)
        {
            List<ItemXML> _list = new List<ItemXML>();
            using (StreamReader reader = new StreamReader(path))
            {
                var header = reader.ReadLine().Split(_columnDelimiter);

                while(reader.ReadLine() is String line)
                {
                    _list.Add(new ItemXML(header, line, _columnDelimiter, _itemDelimiter));
                }
            }

            return _list;
        }

        /// <summary>
        /// Items are sorted by Path so rows with common leading segments sit next to each other.
        /// This lets each row reuse the branches the previous row built.
        /// </summary>
        public void WriteXML(List<ItemXML> list, string filename)
        {
            var orderedList = list.OrderBy(item => item.Path).ToList();
            var xmlDoc = new XmlDocument();

            XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            // DocumentElement is still null here, so the declaration becomes the first child. sim
            // is appended after the loop and comes after it.
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmlDeclaration, root);

            XmlNode sim = xmlDoc.CreateElement(ElementTypes.SimulationDevice);
            XmlAttribute xmlAttr = xmlDoc.CreateAttribute("Name");
            xmlAttr.Value = ElementTypes.SimulationDevice;
            sim.Attributes.Append(xmlAttr);
            var prevPath = "";
            // Example: after "PC1->Sim.1->A", the path "PC1->Sim.1->B" reuses the PC1 and Sim.1
            // branches found by XPath and creates only a new Branch "B" to hold its Item leaf.
            for (int i = 0; i < orderedList.Count; i++)
            {
                // Previous and current paths are compared segment by segment at the same index.
                var prevBranch = prevPath.Split(new string[] { _itemDelimiter }, StringSplitOptions.None).ToArray();
                var curBranch = orderedList[i].Path.Split(new string[] { _itemDelimiter }, StringSplitOptions.None).ToArray();
                var textMatch = false;

                XmlNode current = sim;

                for (int x = 0; x < curBranch.Count(); x++)
                {
                    // A single-segment path never reuses an existing branch; a new Branch is
                    // created for it every time.
                    var nodes = curBranch.Count() > 1 ? true : false;

                    // Reuse continues only while every earlier segment also matched. Once a Branch
                    // is created in this row, textMatch stays true and all remaining segments get
                    // new branches.
                    if (nodes && !textMatch && x < prevBranch.Count() && prevBranch[x] == curBranch[x])
                    {
                        // Builds an XPath of x+1 Branch steps with the name filter on the last
                        // one. For example, x = 1 and segment "Sim.1" give
                        // "/Branch/Branch[@UserFriendlyName='Sim.1']".
                        var searchNode = "/" + _branchElement;
                        for (int j = 0; j < x; j++)
                        {
                            searchNode += "/" + _branchElement;
                        }

                        searchNode += "[@UserFriendlyName='" + curBranch[x] + "']";
                        current = sim.SelectSingleNode(searchNode);
                    }
                    else
                    {
                        var node = xmlDoc.CreateElement(ElementTypes.Branch);
                        xmlAttr = xmlDoc.CreateAttribute("UserFriendlyName");
                        xmlAttr.Value = curBranch[x];
                        node.Attributes.Append(xmlAttr);
                        xmlAttr = xmlDoc.CreateAttribute("ItemID");
                        var id = "";
                        id = "";
                        // The branch ItemID joins segments 0..x with the ID delimiter. For
                        // example, "PC1->Sim.1->A" at x = 2 gives "PC1.Sim.1.A" with the default
                        // ".".
                        for (int j = 0; j <= x; j++)
                        {
                            id += j == x ? curBranch[j] : curBranch[j] + _IDdelimiter;
                        }
                        xmlAttr.Value = id;
                        node.Attributes.Append(xmlAttr);
                        current.AppendChild(node);

                        current = node;

                        textMatch = true;
                    }
                }

                // Every attribute of the row, in dictionary order, becomes an XML attribute of the
                // Item leaf under the deepest branch reached.
                var leaf = xmlDoc.CreateElement(ElementTypes.Item);
                foreach (var attrib in orderedList[i].Attributes)
                {
                    xmlAttr = xmlDoc.CreateAttribute(attrib.Key);
                    xmlAttr.Value = attrib.Value;
                    leaf.Attributes.Append(xmlAttr);
                }

                current.AppendChild(leaf);

                prevPath = orderedList[i].Path;
            }
            xmlDoc.AppendChild(sim);

            xmlDoc.Save(filename);
        }

        public static XDocument WriteXML(string path)
        {
            try
            {
                var list = OpenFile(path);
                var orderedList = list.OrderBy(item => item.Path).ToList();
                var doc = new XDocument();
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }

            XDocument xmlDoc = null;
            return xmlDoc;
        }
    }

    /// <summary>
    /// Flattens SpreadsheetML worksheets into comma-separated lines, one per Row, taking each Data
    /// cell's text in document order.
    /// </summary>
    class XmlSpreadSheetReader
    {
        private static XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
        private static XNamespace o = "urn:schemas-microsoft-com:office:office";
        private static XNamespace x = "urn:schemas-microsoft-com:office:excel";

        private string outputPath = "Spreadsheet.csv";

        /// <summary>
        /// Reading and writing happen in the constructor; the default output file is
        /// Spreadsheet.csv in the working directory.
        /// </summary>
        public XmlSpreadSheetReader(string path)
        {
            ReadFile(path);
        }
        public XmlSpreadSheetReader(string path, string output)
        {
            outputPath = output;
            ReadFile(path);
        }
        private void ReadFile(string path)
        {
            XDocument xmlDoc = XDocument.Load(path);
            // Overwrites the output file. Rows of all worksheets go into it one after another,
            // with nothing between sheets.
            using (StreamWriter writer = new StreamWriter(outputPath, false))
            {
                foreach (var sheet in xmlDoc.Descendants(ss + "Worksheet"))
                {
                    var rows = sheet.Descendants(ss + "Row").ToArray();
                    for (int i = 0; i < rows.Count(); i++)
                    {
                        var data = rows[i].Descendants(ss + "Data").ToArray();
                        var line = "";
                        for (int j = 0; j < data.Count(); j++)
                        {
                            // Cell text is written without quoting, so a comma inside a cell
                            // becomes an extra column when the line is split again.
                            line += data[j].Value + ",";
                        }
                        // string.TrimEnd(char) removes every trailing comma, so empty trailing
                        // cells disappear along with the separator added after the last cell.
                        line = line.TrimEnd(',');
                        writer.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a SpreadsheetML stream into the document produced by Functions.LoadFromItemXML.
        /// It returns null when there are no data rows or when any step throws; the exception is
        /// logged.
        /// </summary>
        public static XDocument ReadStream(MemoryStream stream)
        {
            var utf8 = UTF8Encoding.UTF8;
            byte[] bytes;
            try
            {
                XDocument xmlDoc;
                using (var xr = XmlReader.Create(stream))
                {
                    xmlDoc = XDocument.Load(xr);
                }
                
                if (xmlDoc != null)
                {
                    // Rows are rebuilt in memory as UTF-8 text with '\n' endings, so the same
                    // line-based CSV parsing can run over them.
                    MemoryStream ms = new MemoryStream();
                    foreach (var sheet in xmlDoc.Descendants(ss + "Worksheet"))
                    {
                        var rows = sheet.Descendants(ss + "Row").ToArray();
                        for (int i = 0; i < rows.Count(); i++)
                        {
                            var data = rows[i].Descendants(ss + "Data").ToArray();
                            var line = "";
                            for (int j = 0; j < data.Count(); j++)
                            {
                                line += data[j].Value + ",";
                            }
                            line = line.TrimEnd(',');
                            line += "\n";

                            bytes = utf8.GetBytes(line);
                            ms.Write(bytes, 0, bytes.Length);
                        }
                    }

                    // Rewound so the reader starts at the first byte just written.
                    ms.Position = 0;

                    var list = new List<ItemXML>();
                    using(StreamReader reader = new StreamReader(ms))
                    {
                        // The first row is the header. The ItemXML constructor used here splits on
                        // ',' and joins paths with "->".
                        var header = reader.ReadLine().Split(',');

                        while(reader.ReadLine() is String line)
                        {
                            list.Add(new ItemXML(header, line));
                        }
                    }
                    if(list.Any())
                    {
                        return Functions.LoadFromItemXML(list);
                    }
                }
            }
            catch(Exception ex)
            {
                Functions.WriteLog(ex);
            }

            return null;
        }
    }

    static class Extensions
    {
        /// <summary>
        /// Removes the suffix at most once: "a.csv.csv" with ".csv" gives "a.csv". A null suffix
        /// returns the input unchanged.
        /// </summary>
        public static string TrimEnd(this string input, string suffixToRemove, StringComparison comparisonType = StringComparison.CurrentCulture)
        {
            if (suffixToRemove != null && input.EndsWith(suffixToRemove, comparisonType))
            {
                return input.Substring(0, input.Length - suffixToRemove.Length);
            }
            return input;
        }

        public static object ConvertToDateTime(this object value)
        {
            // Only values whose text is empty become "NA"; anything else, including DateTime
            // values, is returned as the same object.
            if(value.ToString() == "")
            {
                return "NA";
            }
            else
                return value;
        }

        /// <summary>
        /// Counts the node and each ancestor, so a root node gives 1 and its child 2, one more than
        /// TreeNode.Level.
        /// </summary>
        public static int Level(this TreeNode value)
        {
            if (value == null) throw new ArgumentNullException("value");
            int level = 0;
            for (TreeNode temp = value; temp != null; temp = temp.Parent) level++;
            return level;
        }

        /// <summary>
        /// Colors the node and its whole subtree and expands every node that has children, so the
        /// highlighted subtree is fully visible.
        /// </summary>
        public static void Highlighted(this TreeNode node)
        {
            node.ForeColor = Color.White;
            node.BackColor = SystemColors.Highlight;

            if (node.Nodes.Count > 0)
            {
                node.Expand();
                foreach(TreeNode child in node.Nodes)
                {
                    Highlighted(child);
                }
            }
        }

        /// <summary>
        /// Restores colors over the whole subtree but leaves nodes expanded.
        /// </summary>
        public static void UnHighlighted(this TreeNode node)
        {
            node.ForeColor = SystemColors.ControlText;
            node.BackColor = SystemColors.Control;

            if(node.Nodes.Count > 0)
            {
                foreach(TreeNode child in node.Nodes)
                {
                   UnHighlighted(child);
                }
            }
        }

        public static void CopyToClipboardOLD(this XmlTreeNode node)
        {
            var element = node.GetElement();
            
            Clipboard.SetDataObject(element.ToString());

            Functions.WriteLog("Copied \"{0}\" to clipboard", node.Name);
        }

        /// <summary>
        /// Resource takes priority; a CsvModbusCacheItem is copied only when there is no Resource.
        /// The log line is written even when neither is set and nothing is copied.
        /// </summary>
        public static void CopyToClipboard(this XmlTreeNode node)
        {
            if(node.Resource != null)
                Clipboard.SetData("Resource", node.Resource);
            else if (node.CsvModbusCacheResource != null && node.CsvModbusCacheResource is CsvModbusCacheItem)
                Clipboard.SetData("CsvModbusCache", node.CsvModbusCacheResource as CsvModbusCacheItem);
            Functions.WriteLog("Copied \"{0}\" to clipboard", node.Name);
        }
    }

    struct ImageKeys
    {
        public static string BranchOpen = "BranchOpen";
        public static string BranchClosed = "BranchClosed";
        public static string Item = "Item";
        public static string ItemRW = "ItemRW";
    }

    struct ImageIndexes
    {
        public static int BranchOpen = 1;
        public static int BranchClosed = 0;
        public static int Item = 2;
        public static int ItemRW = 3;
    }

    /// <summary>
    /// Ranks element type names so nodes sort by their level in the hierarchy.
    /// </summary>
    [Serializable]
    public class Element : IComparable
    {
        private string Name { get; set; }
        private int Value { get; set; } = 0;

        public Element(string name)
        {
            Name = name;
            // Names missing from the table rank 0, the same as items.
            Value = ElementValues.ContainsKey(Name) ? ElementValues[Name] : 0;
        }

        public Element(Type type)
        {
            Name = type.Name;
            Value = ElementValues.ContainsKey(Name) ? ElementValues[Name] : 0;
        }
        
        /// <summary>
        /// Compares the other element's value against this one, so higher values sort first. The
        /// order is Root (10), then Computer (3), Server (2), Branch and SimulationDevice (1), and
        /// items (0).
        /// </summary>
        public int CompareTo(object obj)
        {
            return (obj as Element).Value.CompareTo(Value);
        }

        public override string ToString()
        {
            return String.IsNullOrEmpty(Name) ? base.ToString() : Name;
        }

        private static Dictionary<string, int> ElementValues { get; set; } = new Dictionary<string, int>
        {
            { "Item", 0 },
            { "EVirtualItem", 0 },
            { "VirtualItem", 0 },
            { "EItem", 0 },
            { "Branch", 1 },
            { "EVirtualBranch", 1 },
            { "VirtualBranch", 1 },
            { "EBranch", 1 },
            { "SimulationDevice", 1 },
            { "Server", 2 },
            { "EServer", 2 },
            { "EVirtualServerBETA", 2 },
            { "Computer", 3 },
            { "Root", 10 },
        };
    }

    public struct XmlAttributeTypes
    {
        public const string Computer = "Computer";
        public const string Server = "Server";
        public const string ItemID = "ItemID";
        public const string Name = "Name";
        public const string DataType = "DataType";
        public const string Description = "Description";
        public const string Value = "Value";
        public const string Timestamp = "Timestamp";
        public const string Writeable = "Writeable";
        public const string Path = "Path";
        public const string Enabled = "Enabled";
        public const string UpdateRate = "UpdateRate";
        public const string DestinationItem = "DestinationItem";

        /// <summary>
        /// Maps the resource names BrowsePath and UserFriendlyName to ItemID and Name; every other
        /// name is returned unchanged.
        /// </summary>
        public static string Convert(string attribute)
        {
            switch (attribute)
            {
                case ResourceAttributeTypes.BrowsePath:
                    return ResourceAttributeTypes.Convert(attribute);
                case ResourceAttributeTypes.UserFriendlyName:
                    return ResourceAttributeTypes.Convert(attribute);
                default:
                    return attribute;
            }
        }

        /// <summary>
        /// Holds the constants in declaration order; a new constant does not appear here unless
        /// added by hand.
        /// </summary>
        public static List<string> Types = new List<string>()
        {
            Computer,
            Server,
            ItemID,
            Name,
            DataType,
            Description,
            Value,
            Timestamp,
            Writeable,
            Path,
            Enabled,
            UpdateRate,
            DestinationItem,
        };
    }

    public struct ResourceAttributeTypes
    {
        public const string Computer = "Computer";
        public const string Server = "Server";
        public const string BrowsePath = "BrowsePath";
        public const string UserFriendlyName = "UserFriendlyName";
        public const string DataType = "DataType";
        public const string Description = "Description";
        public const string Value = "Value";
        public const string Timestamp = "Timestamp";
        public const string Writeable = "Writeable";
        public const string Path = "Path";
        public const string Enabled = "Enabled";
        public const string DestinationItem = "DestinationItem";
        public const string UpdateRate = "UpdateRate";
        public const string DataDirection = "DataDirection";
        public const string Expression = "Expression";
        public const string StartValue = "StartValue";

        /// <summary>
        /// Example: "BrowsePath" gives "ItemID" and "UserFriendlyName" gives "Name". "DataType" is
        /// returned as it is, since both sets of names use it.
        /// </summary>
        public static string Convert(string attribute)
        {
            switch (attribute)
            {
                case BrowsePath:
                    return XmlAttributeTypes.ItemID;
                case UserFriendlyName:
                    return XmlAttributeTypes.Name;
                default:
                    return attribute;
            }
        }

        public static List<string> Types = new List<string>()
        {
            Computer,
            Server,
            BrowsePath,
            UserFriendlyName,
            DataType,
            Description,
            Value,
            Timestamp,
            Writeable,
            Path,
            Enabled,
            DestinationItem,
            UpdateRate,
            DataDirection,
            Expression,
            StartValue,
        };
    }
}
