/*
 * Turns a binary-serialized Configuration into a trimmed CSV and then hands that CSV to
 * GenerateXML. WriteOutputXml parses "Name:value" arguments into the static input and output path
 * fields that GenerateCacheFile reads, so those fields are shared state that persists between
 * calls. GenerateCacheFile deserializes the config through ConfigurationBinder, reads the
 * configured row window with CsvFileReader, writes the selected columns to Output.csv with a
 * header from HeaderTypes, and passes that file on. Entry points that catch exceptions print them
 * and append them to a log file instead of rethrowing.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

using CsvClassLibrary;

namespace CSVfileServer
{
    class ConfigurationManager
    {
        /// <summary>
        /// Argument names expected before the colon in each "Name:value" argument;
        /// GenerateArguments builds strings in this form and WriteOutputXml parses them.
        /// </summary>
        public struct Arguments
        {
            public static string Reference = "ReferenceFile";
            public static string Input = "InputFile";
            public static string Config = "ConfigFile";
            public static string Output = "OutputFile";
        };
        /// <summary>
        /// Used with a split count of 2, so only the first colon separates name from value; e.g.
        /// "ConfigFile:C:/x.config" keeps "C:/x.config" whole.
        /// </summary>
        private static readonly char[] _argDelimiter = { ':' };
        
        private static String _logFile = "ProcessConfiguration.log";

        /// <summary>
        /// Empty means no input path came from the arguments, and GenerateCacheFile then falls back
        /// to the configuration's Path; a value set here stays set between calls.
        /// </summary>
        private static String _inputFilePath = "";
        /// <summary>
        /// Output path given to GenerateXML; replaced by the OutputFile argument or the output
        /// parameter and kept for later calls.
        /// </summary>
        private static String _outputSimulationFile = "SimulationCache.xml";
        /// <summary>
        /// Intermediate CSV, written relative to the current working directory and overwritten on
        /// each run.
        /// </summary>
        private static readonly String _outputCsvFileName = "Output.csv";
        private static readonly String _configFileDefault = "CsvFileServer.config";

        public static void WriteConfigFile(CsvFileReader reader, Dictionary<String,int> attributes)
        {
            WriteConfigFile(_configFileDefault, reader, attributes);
        }
        public static void WriteConfigFile(String path, CsvFileReader reader, Dictionary<String,int> attributes)
        {
        }
        /// <summary>
        /// Returns the deserialized Configuration, or null after printing the message when the file
        /// cannot be opened or deserialized, including when the binder rejects a type.
        /// </summary>
        public static Configuration ReadConfigFile(String path)
        {
            try
            {
                using (Stream stream = new FileStream(path, FileMode.Open))
                {
                    if (stream == null) return null;

                    IFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new ConfigurationBinder();
                    Configuration configuration = (Configuration)formatter.Deserialize(stream);
                    return configuration; 
                }

            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Same deserialization as ReadConfigFile, but returns only Path, and an empty string
        /// instead of null when an exception occurs.
        /// </summary>
        public static String GetPathFromConfigFile(String path)
        {
            try
            {

                using (Stream stream = new FileStream(path, FileMode.Open))
                {
                    if (stream == null) return null;

                    IFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new ConfigurationBinder();
                    Configuration configuration = (Configuration)formatter.Deserialize(stream);
                   return configuration.Path; 
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return "";
        }
        /*
         * This function is responsible for parsing arguments that are passed by other applications.
         * 
         */
        public static String GetArgument(String[] args,String argument_type)
        {

            // Returns the value of the first argument whose text contains argument_type anywhere,
            // not only as a prefix; "" when none matches or the matching argument has no colon.
            foreach(String arg in args)
            {
                if(arg.Contains(argument_type))
                {
                    String[] content = arg.Split(_argDelimiter, 2);
                    return content.Count() > 1 ? content[1] : "";
                }
            }
            return "";
        }
     
        /// <summary>
        /// Wraps WriteOutputXml so every failure, including the validation exceptions it throws, is
        /// printed and logged rather than propagated.
        /// </summary>
        public static void CreateOutputXml(String[] args)
        {
            try
            {
                WriteOutputXml(args);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                Log(e.Message);
            }
        }
        /// <summary>
        /// Collects every "Name:value" argument into a dictionary, requires a ConfigFile entry,
        /// stores InputFile and OutputFile in the static fields and then runs GenerateCacheFile.
        /// </summary>
        private static void WriteOutputXml(String[] args)
        {
            if (args.Count() == 0)
            {
                throw new Exception("Empty arguments, to start a process, a configuration must atleast be given as an argument. Refer to ConfigurationProess Help menu.");
            }
            var arguments = new Dictionary<String, String>();
            // Arguments without a colon are skipped; a repeated name makes Add throw, which
            // CreateOutputXml catches and logs.
            foreach (var a in args)
            {
                String[] arg_type = a.Split(_argDelimiter, 2);
                if (arg_type.Count() > 1)
                {
                    arguments.Add(arg_type[0], arg_type[1]);
                }
            }
            if (arguments.Count == 0)
            {
                throw new Exception("No valid arguments parsed. Valid arguments are \"InputFile\" , \"ConfigFile\", or \"OutputFile\".");
            }


            // Only ConfigFile is mandatory; the other names are optional.
            var configName = arguments.ContainsKey(Arguments.Config);
            if(!configName)
            {
                throw new Exception("Missing configuration argument. Refer to this as an example for a valid configuration argument: \"ConfigFile:Directionary/Folder/File.config\"");
            }
            // Resetting to "" when InputFile is absent clears any path left from an earlier call,
            // so the configuration's Path is used instead.
            _inputFilePath = arguments.ContainsKey(Arguments.Input) ? arguments[Arguments.Input] : "";
            _outputSimulationFile = arguments.ContainsKey(Arguments.Output) ? arguments[Arguments.Output] : _outputSimulationFile;
            
            GenerateCacheFile(arguments[Arguments.Config]);

        }
        /// <summary>
        /// Validates the path, deserializes the configuration, reads the selected rows and writes
        /// Output.csv before handing it to GenerateXML; throws on any invalid input.
        /// </summary>
        public static void GenerateCacheFile(String config_path)
        {
            // The extension test is an exact, case-sensitive comparison, so "x.CONFIG" is
            // rejected.
            if(string.IsNullOrEmpty(config_path) || !File.Exists(config_path) || Path.GetExtension(config_path) != ".config")
            {
                throw new Exception("Invalid configuration file. Check path directory or path's file extension.");
            }
            using (Stream stream = new FileStream(config_path, FileMode.Open))
            {
                if (stream == null) return ;

                IFormatter formatter = new BinaryFormatter();
                formatter.Binder = new ConfigurationBinder();
                // The binder throws SerializationException for any type outside its list, which
                // ends the call here.
                Configuration configuration = (Configuration)formatter.Deserialize(stream);
                // An input path already held in the static field wins over configuration.Path.
                _inputFilePath = !String.IsNullOrEmpty(_inputFilePath) ? _inputFilePath : configuration.Path;

                if(String.IsNullOrEmpty(_inputFilePath))
                {
                    throw new Exception("Invalid input file path. Did not find an input path from args or configuration object.");
                }
                CsvFileReader reader = new CsvFileReader(_inputFilePath);
                reader.SetStartPosition(configuration.StartPostion);
                reader.SetEndPosition(configuration.EndPosition);
                // Must be set before SelectRows, which splits each line with this delimiter.
                reader.Delimiter = configuration.Delimiter;
                Dictionary<String, int> selectedHeaders = configuration.ColumnIndexes;

                var rows = reader.SelectRows();
                if(rows.Count == 0)
                {
                    throw new Exception("Cannot apply configuration on empty rows.");
                }
                // Header and rows enumerate the same dictionary, so header names line up with the
                // written columns.
                var header = CreateTrueCsvHeader(selectedHeaders);
                var csvPath = _outputCsvFileName;
                WriteCsvFile(csvPath, header, rows, selectedHeaders);

                // GenerateXML receives the intermediate CSV and the output path in the same
                // "Name:value" form that WriteOutputXml parses.
                var args = new string[] {string.Format("InputFile:{0}",csvPath), string.Format("OutputFile:{0}",_outputSimulationFile)};
                new GenerateXML(args);

            }
        }
        /// <summary>
        /// Non-throwing entry point: sets the output path, which stays set even if generation
        /// fails, and logs any exception.
        /// </summary>
        public static void GenerateCacheFile(String config_path, String output)
        {
            try
            {
                _outputSimulationFile = output;
                GenerateCacheFile(config_path);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                Log(e.Message);
            }



        }
        /// <summary>
        /// Sets the input path first so it takes precedence over the configuration's Path;
        /// exceptions are caught by the two-argument overload.
        /// </summary>
        public static void GenerateCacheFile(String input_path, String config_path, String output)
        {
            _inputFilePath = input_path;
            GenerateCacheFile(config_path, output);
        }
        /// <summary>
        /// Writes the header, then one line per source row, taking for each configured column the
        /// source field at its index.
        /// </summary>
        private static void WriteCsvFile(String path, String header, List<String[]> contents, Dictionary<String, int> dictionary)
        {
            using (var stream = new StreamWriter(path, false))
            {
                stream.WriteLine(header);
                foreach (var query in contents)
                {
                    String row = "";
                    foreach (KeyValuePair<String, int> record in dictionary)
                    {
                        int index = record.Value;
                        // A negative index emits an empty field for that column.
                        if (index < 0)
                        {
                            row += ",";
                            continue;
                        }
                        // A source row with no field at this index throws
                        // IndexOutOfRangeException.
                        String value = query[index];
                        if (record.Key == "DataType")
                        {
                            value = GetOPCDataType(value);
                        }

                        row += value + ",";
                    }
                    // TrimEnd strips every trailing comma, so trailing empty columns are dropped
                    // too: columns {Name:0, Path:-1} and row ["A","x"] build "A,," and write "A".
                    stream.WriteLine(row.TrimEnd(','));
                }
            }
        }
        /// <summary>
        /// Maps each configured key to its display header via HeaderTypes; a key missing from that
        /// table throws KeyNotFoundException.
        /// </summary>
        private static String CreateTrueCsvHeader(Dictionary<String, int> dictionary)
        {
            String header = "";
            HeaderTypes headers = new HeaderTypes();
            foreach (KeyValuePair<String, int> record in dictionary)
            {
                header += headers.CsvHeaders[record.Key] + ",";
            }
            return header.TrimEnd(',');
        }
        /// <summary>
        /// Translates the file's type names to .NET type names, e.g. "INT" to "System.Int32";
        /// matching is case-sensitive and any other value passes through unchanged.
        /// </summary>
        private static String GetOPCDataType(String filedatatype)
        {
            String dataType = filedatatype;
            switch (filedatatype)
            {
                case "INT":
                    dataType = "System.Int32";
                    break;
                case "ASCII":
                    dataType = "System.String";
                    break;
                case "DOUBLE":
                    dataType = "System.Double";
                    break;
                case "FLOAT":
                    dataType = "System.Single";
                    break;
                default:
                    dataType = filedatatype;
                    break;
            }
            return dataType;
        }
        /// <summary>
        /// Builds the four "Name:value" strings in the format GetArgument and WriteOutputXml parse,
        /// in the order Reference, Input, Config, Output.
        /// </summary>
        public static String[] GenerateArguments(String reference_path, String input_path, String config_path, String xml_path)
        {
            return new String[] 
            {
                String.Format("{0}:{1}",Arguments.Reference,reference_path),
                String.Format("{0}:{1}",Arguments.Input, input_path),
                String.Format("{0}:{1}",Arguments.Config,config_path),
                String.Format("{0}:{1}",Arguments.Output,xml_path)
            };

        }
        /// <summary>
        /// Appends "timestamp:message" to the log file in the working directory, creating the file
        /// if needed.
        /// </summary>
        private static void Log(String message)
        {
            using (var stream = new StreamWriter(_logFile, true))
            {
                stream.WriteLine(String.Format("{0}:{1}", DateTime.Now.ToString(), message));
            }
        }

        /// <summary>
        /// Limits BinaryFormatter to the types in _allowedTypes; any other type name makes
        /// BindToType throw.
        /// </summary>
        private sealed class ConfigurationBinder : SerializationBinder
        {
            /// <summary>
            /// Besides Configuration and String, a serialized Dictionary carries its comparer and
            /// an array of key/value pairs, so those types are listed as well.
            /// </summary>
            private static readonly Type[] _allowedTypes =
            {
                typeof(Configuration),
                typeof(String),
                typeof(Dictionary<String, int>),
                typeof(KeyValuePair<String, int>),
                typeof(KeyValuePair<String, int>[]),
                EqualityComparer<String>.Default.GetType()
            };

            public override Type BindToType(String assemblyName, String typeName)
            {
                // Type.GetType returns null when the name cannot be resolved; both that case and
                // an unlisted type throw.
                var type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
                if (type == null || !_allowedTypes.Contains(type))
                {
                    throw new SerializationException(String.Format("Type {0} is not allowed in a configuration file.", typeName));
                }
                return type;
            }
        }
    }
}
