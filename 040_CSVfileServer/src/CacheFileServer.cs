using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CsvClassLibrary;
using CSVfileServer;

namespace CSVfileServer
{
    /// <summary>
    /// Generates a valid output xml based on valid argument inputs.
    /// </summary>
    class CacheFileServer
    {
        /// <summary>
        /// Process output based on program's argument inputs.
        /// </summary>
        /// <param name="args"></param>
        public static void ProcessOutput(string[] args) {
            try
            {
                string reference_path = ConfigurationManager.GetArgument(args, ConfigurationManager.Arguments.Reference);
                string config_path = ConfigurationManager.GetArgument(args, ConfigurationManager.Arguments.Config);
                string output_path = ConfigurationManager.GetArgument(args, ConfigurationManager.Arguments.Output);
                string input_path = ConfigurationManager.GetArgument(args, ConfigurationManager.Arguments.Input);
                StartProcess(reference_path, input_path, config_path, output_path);
            }
            catch (Exception e) {
                WriteLog("ProcessOutput: " + e.Message);
            }
        }
        /// <summary>
        /// Process Xml output while Configuration path exists.
        /// </summary>
        /// <param name="config_path"></param>
        /// <param name="output_path"></param>
        private static void ProcessConfig(string config_path, string output_path) {
            if (!File.Exists(config_path)) {
                throw new Exception("Configuration file does not exist.");
            }

            ConfigurationManager.GenerateCacheFile(config_path, output_path);
        }
        /// <summary>
        /// Process Xml output while Configuration path does not exist.
        /// </summary>
        /// <param name="reference_path"></param>
        /// <param name="output_path"></param>
        private static void ProcessWithoutConfig(string reference_path, string output_path) {
            File.Copy(reference_path, output_path, true);
        }
        /// <summary>
        /// Process Xml output with input file. Ignores the reference file.
        /// </summary>
        /// <param name="input_path"></param>
        /// <param name="config_path"></param>
        /// <param name="output_path"></param>
        private static void ProcessWithInput(string input_path, string config_path, string output_path) {
            if (!File.Exists(config_path))
            {
                throw new Exception("Configuration file does not exist.");
            }

            ConfigurationManager.GenerateCacheFile(input_path, config_path, output_path);
        }
        /// <summary>
        /// Process Xml output given Reference file and Configuration.
        /// </summary>
        /// <param name="reference_path">Reference Xml file path.</param>
        /// <param name="config_path">Configuration file path.</param>
        /// <param name="output_path">Output Xml file path.</param>
        private static void ProcessWithReference(string reference_path, string config_path, string output_path) {
            if (!File.Exists(reference_path))
            {
                ProcessConfig(config_path, output_path);
            }
            else if (!File.Exists(config_path))
            {
                ProcessWithoutConfig(reference_path, output_path);
            }
            else
            {
                if (Path.GetExtension(reference_path) != ".xml")
                {
                    throw new Exception("Reference file was not a valid Xml extension.");
                }

                _referenceFile = reference_path;
                ConfigurationManager.GenerateCacheFile(config_path, _tempFile); // write a temp file.
                JoinXDocuments(_referenceFile, output_path);
            }
        }
        /// <summary>
        /// Process Xml output with Reference file, valid input file and a valid configuration file path.
        /// </summary>
        /// <param name="reference_path">Reference Xml file path.</param>
        /// <param name="input_path">Input Csv file path.</param>
        /// <param name="config_path">Configuration file path.</param>
        /// <param name="output_path">Output Xml file path.</param>
        private static void ProcessWithReference(string reference_path, string input_path, string config_path, string output_path) {
            if (!File.Exists(reference_path))
            {
                ProcessWithInput(input_path, config_path, output_path);
            }
            else if (!File.Exists(config_path))
            {
                ProcessWithoutConfig(reference_path, output_path);
            }
            else
            {
                if (Path.GetExtension(reference_path) != ".xml")
                {
                    throw new Exception("Reference file was not a valid Xml extension.");
                }

                _referenceFile = reference_path;
                ConfigurationManager.GenerateCacheFile(input_path, config_path, _tempFile); // write a temp file.
                JoinXDocuments(_referenceFile, output_path);
            }
        }
        /// <summary>
        /// Start Processing Output Xml ultimately.
        /// </summary>
        /// <param name="reference_path">Reference Xml file path.</param>
        /// <param name="input_path">Input Csv file path.</param>
        /// <param name="config_path">Configuration file path.</param>
        /// <param name="output_path">Output Xml file path.</param>
        private static void StartProcess(string reference_path, string input_path, string config_path, string output_path)
        {
            if (File.Exists(input_path))
            {
                ProcessWithReference(reference_path, input_path, config_path, output_path);
            }
            else
            {
                ProcessWithReference(reference_path, config_path, output_path);
            }
        }
        /// <summary>
        /// Join Xml documents based on reference path and output path.
        /// </summary>
        /// <param name="reference_path">Reference Xml file path.</param>
        /// <param name="output_path">Output Xml file path.</param>
        public static void JoinXDocuments(string reference_path, string output_path) {
            if (!File.Exists(reference_path))
            {
                WriteLog("Error: Reference file was not generated after starting configuration process.");
            }

            if (!File.Exists(output_path))
            {
                WriteLog("Error: Output file was not generated after starting configuration process.");
            }

            XDocument ref_doc = XDocument.Load(reference_path);
            XDocument output_doc = XDocument.Load(_tempFile);

            IEnumerable<XElement> ref_elements = ref_doc.Root.Elements();
            IEnumerable<XElement> concatenated_elements = output_doc.Root.Elements().Union(ref_elements, new XDocumentComparer());
            XElement root_scope = new XElement(ElementTypes.SimulationDevice);
            root_scope.SetAttributeValue(AttributeTypes.Name, ElementTypes.SimulationDevice);
            XDocument doc = new XDocument(root_scope);

            foreach (XElement el in concatenated_elements)
            {
                doc.Root.Add(el);
            }

            doc.Save(output_path);
        }

        
        private static readonly string _logFile = "CacheFileServer.log";

        private static readonly string _tempFile = "TempCache.xml";
        private static string _referenceFile = "Reference.xml";
        private static void WriteLog(string message)
        {
            using (StreamWriter sw = new StreamWriter(_logFile, true))
            {
                sw.WriteLine($"{DateTime.Now.ToString()}: {message}");
            }
        }
    }
}
