using CsvClassLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace CSVfileServer
{
    /// <summary>
    /// ConfigurationManager is a class that is able to read and generate configurations. A configuration allows users to manipulate the generation of csv items, without the potential risk corrupting the application.
    /// The Configuration class used in different places and should be serialized first to the file.
    /// </summary>
    class ConfigurationManager
    {
        /// <summary>
        /// Writes config file.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attributes"></param>
        public static void WriteConfigFile(CsvFileReader reader, Dictionary<string, int> attributes) {
            WriteConfigFile(_configFileDefault, reader, attributes);
        }
        /// <summary>
        /// Write config file to specified path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="reader"></param>
        /// <param name="attributes"></param>
        public static void WriteConfigFile(string path, CsvFileReader reader, Dictionary<string, int> attributes) {
            Configuration configuration = new Configuration
            {
                Path = reader.Path,
                StartPostion = reader.StartPosition,
                EndPosition = reader.EndPosition,
                Delimiter = reader.Delimiter,
                ColumnIndexes = attributes
            };

            using (Stream stream = new FileStream(path, FileMode.Create))
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, configuration);
            }
        }
        /// <summary>
        /// Reads config file from a stream path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Configuration ReadConfigFile(string path)
        {
            try
            {
                using (Stream stream = new FileStream(path, FileMode.Open))
                {
                    if (stream is null)
                        return null;

                    IFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new ConfigurationBinder();

                    var result = (Configuration)formatter.Deserialize(stream);

                    return result;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Read config contents from stream path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetPathFromConfigFile(string path) {
            try
            {
                using (Stream stream = new FileStream(path, FileMode.Open))
                {
                    if (stream is null)
                        return null;

                    IFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new ConfigurationBinder();

                    var result = (Configuration)formatter.Deserialize(stream);

                    return result.Path;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return "";
        }
        /// <summary>
        /// From program's arguments in Console App, parse the arguments to start an application.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string GetArgument(string[] args, string argument_type) {
            foreach (string arg in args) {
                if (arg.Contains(argument_type)) {
                    string[] temp = arg.Split(_argDelimiter, 2);
                    return temp.Count() > 1 ? temp[1] : "";
                }
            }
            return "";
        }
        /// <summary>
        /// Create an output xml following the file format of a configuration and it's valid xml file path.
        /// </summary>
        /// <param name="args"></param>
        public static void CreateOutputXml(string[] args) {
            try
            {
                WriteOutputXml(args);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Log(e.Message);
            }
        }
        /// <summary>
        /// Write an output xml file. 
        /// </summary>
        /// <param name="args">Valid configuration file and a valid xml file are strictly required to start a process and write output file.</param>
        private static void WriteOutputXml(string[] args)
        {
            if (args.Count() == 0)
            {
                throw new Exception("Empty arguments, to start a process, a configuration must atleast be given as an argument. Refer to ConfigurationProess Help menu.");
            }

            Dictionary<string, string> _dictArgs = new Dictionary<string, string>();

            /// Create a dictionary of arguments.
            foreach (string arg in args)
            {
                string[] temp = arg.Split(_argDelimiter, 2);
                if (temp.Count() > 1)
                {
                    _dictArgs.Add(temp[0], temp[1]);
                }
            }

            if (_dictArgs.Count == 0)
            {
                throw new Exception("No valid arguments parsed. "
                    + $"Valid arguments are \"{ConfigurationManager.Arguments.Input}\" , " +
                    $"\"{ConfigurationManager.Arguments.Config}\", " +
                    $"or \"{ConfigurationManager.Arguments.Output}\"." );
            }

            bool hasConfig = _dictArgs.ContainsKey(ConfigurationManager.Arguments.Config);
            if (!hasConfig)
            {
                throw new Exception("Missing configuration argument. " +
                    "Refer to this as an example for a valid configuration argument: " +
                    "\"ConfigFile:Directionary/Folder/File.config\"");
            }
            _inputFilePath =    _dictArgs.ContainsKey(ConfigurationManager.Arguments.Input) 
                                ? _dictArgs[ConfigurationManager.Arguments.Input] 
                                : "";

            _outputSimulationFile = _dictArgs.ContainsKey(ConfigurationManager.Arguments.Output) 
                                    ? _dictArgs[ConfigurationManager.Arguments.Output]
                                    : _outputSimulationFile;

            GenerateCacheFile(_dictArgs[ConfigurationManager.Arguments.Config]);
        }
        /// <summary>
        /// Generate Input Xml file when there's a valid input file path.
        /// </summary>
        /// <param name="config_path"></param>
        public static void GenerateCacheFile(string config_path) {
            if (string.IsNullOrEmpty(config_path)
                || !File.Exists(config_path)
                || Path.GetExtension(config_path) != ".config") {
                throw new Exception("Invalid configuration file. Check path directory or path's file extension.");
            }

            using (Stream stream = new FileStream(config_path, FileMode.Open))
            {
                if (stream is null)
                    return;

                IFormatter formatter = new BinaryFormatter();
                formatter.Binder = new ConfigurationBinder();

                var result = (Configuration)formatter.Deserialize(stream);

                _inputFilePath = !String.IsNullOrEmpty(_inputFilePath) 
                    ? _inputFilePath : result.Path;

                if (string.IsNullOrEmpty(_inputFilePath))
                {
                    throw new Exception("Invalid input file path. " +
                        "Did not find an input path from args or configuration object."); 
                }

                CsvFileReader reader = new CsvFileReader(_inputFilePath)
                {
                    Delimiter = result.Delimiter,
                };

                reader.SetStartPosition(result.StartPostion);
                reader.SetEndPosition(result.EndPosition);
               
                Dictionary<string, int> indexes = result.ColumnIndexes;

                List<string[]> csv_rows = reader.SelectRows();

                if (csv_rows.Count == 0)
                {
                    throw new Exception("Cannot apply configuration on empty rows.");
                }

                string header = CreateTrueCsvHeader(indexes);

                WriteCsvFile(_outputCsvFileName, header, csv_rows, indexes);

                string[] xml_args = new string[]
                {
                    $"InputFile:{_outputCsvFileName}",
                    $"OutputFile:{_outputSimulationFile}"
                };
                new GenerateXML(xml_args);
            }
        }
        /// <summary>
        /// Generate Output Xml file, given a valid Csv file path, configuration path and output path.
        /// </summary>
        /// <param name="config_path"></param>
        /// <param name="output"></param>
        public static void GenerateCacheFile(string config_path, string output)
        {
            try
            {
                _outputSimulationFile = output;
                GenerateCacheFile(config_path);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Log(e.Message);
            }
        }
        /// <summary>
        /// Generate Output Xml file, given a valid configuration path and output path.
        /// </summary>
        /// <param name="input_path"></param>
        /// <param name="config_path"></param>
        /// <param name="output"></param>
        public static void GenerateCacheFile(string input_path, string config_path, string output)
        {
            _inputFilePath = input_path;
            GenerateCacheFile(config_path, output);
        }
        /// <summary>
        /// Writes CsvFile based on a header, contents which are mainly used for it's row contents and a dictionary of column index used for certain column field's index.
        /// </summary>
        /// <param name="path">Path to be found or to be created.</param>
        /// <param name="header">True header of Csv Files (e.g. ItemID,Name,DataType,Path etc.)</param>
        /// <param name="contents">Row contents from Reader class.</param>
        /// <param name="dictionary">Dictionary that maps out column indexes based on special fields.</param>
        private static void WriteCsvFile(string path, string header, List<string[]> contents, Dictionary<string, int> dictionary)
        {
            using (StreamWriter sw = new StreamWriter(path, false))
            {
                sw.WriteLine(header);
                foreach (string[] row_item in contents)
                {
                    string line = "";
                    foreach (KeyValuePair<string, int> pair in dictionary)
                    {
                        int column_index = pair.Value;
                        if (column_index < 0)
                        {
                            line += ",";
                            continue;
                        }

                        string value = row_item[column_index];

                        if (pair.Key == "DataType")
                            value = GetOPCDataType(value);

                        line += value + ",";
                    }
                    sw.WriteLine(line.TrimEnd(','));
                }
            }
        }
        /// <summary>
        /// CreateTrueCsvHeader is necessary in ensuring that the Csv file manipulated in the configuration is properly ordered. 
        /// Following a dictionary of field values mapped out from the configuration.
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        private static string CreateTrueCsvHeader(Dictionary<string, int> dictionary) {
            string header = "";

            HeaderTypes headers = new HeaderTypes();

            foreach (KeyValuePair<string, int> pair in dictionary)
            {
                header += headers.CsvHeaders[pair.Key] + ",";
            }

            return header.TrimEnd(',');
        }
        /// <summary>
        /// Map out different OPC Data Types, OpcXmlDA is quite strict in it's xml file, which allows only certain values.
        /// </summary>
        /// <param name="filedatatype"></param>
        /// <returns></returns>
        private static string GetOPCDataType(string filedatatype) {
            string result = filedatatype;

            switch (filedatatype) {
                case "INT":
                    result = "System.Int32";
                    break;
                case "ASCII":
                    result = "System.String";
                    break;
                case "DOUBLE":
                    result = "System.Double";
                    break;
                case "FLOAT":
                    result = "System.Single";
                    break;
                default:
                    result = filedatatype;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Generate arguments from given paths.
        /// </summary>
        /// <param name="reference_path"></param>
        /// <param name="input_path"></param>
        /// <param name="config_path"></param>
        /// <param name="xml_path"></param>
        /// <returns></returns>
        public static string[] GenerateArguments(string reference_path, string input_path, string config_path, string xml_path)
        {
            return new string[] {
                $"{ConfigurationManager.Arguments.Reference}:{reference_path}",
                $"{ConfigurationManager.Arguments.Input}:{input_path}",
                $"{ConfigurationManager.Arguments.Config}:{config_path}",
                $"{ConfigurationManager.Arguments.Output}:{xml_path}"
            };
        }
        /// <summary>
        /// Generate a structure for arguments mainly used in file server for simulation.
        /// </summary>
        public struct Arguments
        {
            /// <summary>
            /// Represents ID for Reference File.
            /// </summary>
            public static string Reference = "ReferenceFile";
            /// <summary>
            /// Represents ID for Input (Csv) File.
            /// </summary>
            public static string Input = "InputFile";
            /// <summary>
            /// Represents ID for Configuration File.
            /// </summary>
            public static string Config = "ConfigFile";
            /// <summary>
            /// Represents ID for Output (Xml) File.
            /// </summary>
            public static string Output = "OutputFile";
        }
          private static readonly char[] _argDelimiter = new char[] { ':' };

        private static string _logFile = "ProcessConfiguration.log";
        private static string _inputFilePath = "";
        private static string _outputSimulationFile = "SimulationCache.xml";
        private static readonly string _outputCsvFileName = "Output.csv";
        private static readonly string _configFileDefault = "CsvFileServer.config";
        private static void Log(string message) {
            using (StreamWriter sw = new StreamWriter(_logFile, true)) {
                sw.WriteLine($"{DateTime.Now.ToString()}:{message}");
            }
        }
        /// <summary>
        /// Restricts deserialization to the types that a Configuration and its
        /// Dictionary&lt;string,int&gt; contain. Any other type throws SerializationException.
        /// </summary>
        private sealed class ConfigurationBinder : SerializationBinder
        {
            private static readonly Type[] _allowedTypes =
            {
                typeof(Configuration),
                typeof(string),
                typeof(Dictionary<string, int>),
                typeof(KeyValuePair<string, int>),
                typeof(KeyValuePair<string, int>[]),
                EqualityComparer<string>.Default.GetType()
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType($"{typeName}, {assemblyName}");
                if (type == null || !_allowedTypes.Contains(type))
                {
                    throw new SerializationException($"Type {typeName} is not allowed in a configuration file.");
                }
                return type;
            }
        }
    }
}
