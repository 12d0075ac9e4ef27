/*
 * Adds one calculation row to a per-server CSV file when invoked as a device method. The
 * constructor builds a child tree of one writable input ("Formula") and two read-only outputs
 * ("Error", "Success"). Each child is keyed under ItemID, so GetInputArguments and
 * GetOutputArguments can split them by key text. Call takes an XML description of the calculation
 * from the first argument, parses it, checks its formula expression and then appends it to the
 * CSV. Every outcome comes back as a list whose last entry is the success flag, preceded by either
 * an error message or a fixed success text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Debugging;
using PlugIn;
using Resources.InterProcess;
namespace Device
{
    public class CalculationAdd : IDeviceItem, IDeviceChild, IDeviceMethod, SystemMethod
    {
        /// <summary>
        /// Every use goes through the null-conditional operator, so a null logger only silences
        /// logging.
        /// </summary>
        private LogTracker m_connectionlogger = null;
        /// <summary>
        /// Supplies ExecutablePath, from which Call derives the CSV file name on every call.
        /// </summary>
        private DeviceWrapper m_device = null;
        public uint TypeDefinition { get; set; } = 0;

        /// <summary>
        /// ItemID is assigned before the argument builders run because each child key embeds it,
        /// e.g. an ItemID of "Calc.Add" gives the input key "Calc.Add.InputArgument.Formula".
        /// </summary>
        public CalculationAdd(string name, string id, ItemProperties properties, LogTracker logger = null, DeviceWrapper device = null)
        {
            Name = name;
            ItemID = id;
            Enabled = false;
            Properties = properties;
            Children = new Dictionary<string, IDeviceChild>();

            m_connectionlogger = logger;
            m_device = device;

            // The builders add keys that differ only by their last segment, so Dictionary.Add sees
            // no duplicate; running them a second time on the same Children would throw on the
            // repeated keys.
            CreateInputArguments();
            CreateOutputArguments();
            return;
        }

        private void CreateInputArguments()
        {
            const string inputname = "Formula";
            var _formulaprop = new ItemProperties
                                  { DataType = typeof(string), Value = "", StatusCode = 0, Writeable = true, Description = "The calculation formula to add" };
            var _formulaargs = new CalculationAttribute(inputname, $"{ItemID}.{AttributeType.InputArgument}.{inputname}", _formulaprop);
            Children.Add(_formulaargs.ItemID, _formulaargs);
            return;
        }

        private void CreateOutputArguments()
        {
            var inputname = "Error";
            var _formulaprop = new ItemProperties { DataType = typeof(string), Value = false, StatusCode = 0, Writeable = false, Description = "A message containing the error thrown during editing." };
            // Concatenation and interpolation both render the enum as its member name, so output
            // keys follow the same ItemID.OutputArgument.Name pattern as the input key.
            var _formulaargs = new CalculationAttribute(inputname, ItemID + "." + AttributeType.OutputArgument.ToString() + "." + inputname, _formulaprop);
            Children.Add(_formulaargs.ItemID, _formulaargs);

            inputname = "Success";
            _formulaprop = new ItemProperties
                               { DataType = typeof(bool), Value = 0, StatusCode = 0, Writeable = false, Description = "True if the calculation edited successfully." };
            _formulaargs = new CalculationAttribute(inputname, ItemID + "." + AttributeType.OutputArgument.ToString() + "." + inputname, _formulaprop);
            Children.Add(_formulaargs.ItemID, _formulaargs);
            return;
        }

        #region IDeviceItem

        public bool Enabled { get; set; }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public ItemProperties Properties { get; set; }


        #endregion

        #region IDeviceChild

        public int Refs { get; set; }
        public Dictionary<string, IDeviceChild> Children { get; set; }
        /// <summary>
        /// The setter discards any value, so the type always reads as Method.
        /// </summary>
        public ChildType Type { get { return ChildType.Method; } set { } }


        public void AddValueToQueue(object value) { }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public int DecreaseRef()
        {
            // Clamped at zero, so extra releases never drive the count negative.
            if (Refs > 0) Refs -= 1;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs += 1;
            return Refs;
        }

        public void SetValue(object value)
        {
            // The two timestamps come from separate UtcNow reads and can differ slightly.
            Properties.ServerTimestamp = DateTime.UtcNow;
            Properties.SourceTimestamp = DateTime.UtcNow;
            Properties.Value = value;
        }

        #endregion

        /// <summary>
        /// Returns e.g. ["Method call was successful. No errors occurred.", true] on success, or
        /// [message, false] for a wrong argument type or a thrown exception.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name} method call initiated... ");

            var results = new List<object>();
            bool success = false;
            // The extension is stripped twice, so "Plant.Device.exe" becomes "Plant.Device" and
            // then "Plant", giving "Plant Calculations.csv" before GetCSVPath resolves where it
            // lives.
            string filepath = CsvCalculationFile.GetCSVPath(Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(m_device.ExecutablePath)) + " Calculations.csv");
            try
            {
                m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Attempting to add a new calculation item to \"{filepath}\"");
                // A missing, null or non-string first argument skips the write and leaves success
                // false.
                if (inputarguments.FirstOrDefault() is string inputarg)
                {
                    m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Input argument is \"{inputarg}\"");
                    // Parse or write failures throw into the catch, leaving success false. The
                    // formula is parsed as the server parses it when it adds the calculation, before
                    // the row is written, so a formula that does not parse leaves no row.
                    var input = CsvCalculationFile.ParseXml(inputarg);
                    // The returned IDs are not used here; any exception it raises skips the write
                    // below.
                    Resources.EVirtualItem.ReturnItemIDsFromExpression(input.Formula);
                    CsvCalculationFile.WriteToCSV(filepath, input);
                    m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Successfully added \"{input.Name}\" to \"{filepath}\"");
                    success = true;
                }
                else
                {
                    m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Input arguments did not contain the appropriate object type");
                    // Adding the message here keeps the finally block from appending the success
                    // text, while success stays false.
                    results.Add("Input arguments did not contain the appropriate object type");
                }
            }
            catch (Exception e)
            {
                m_connectionlogger?.WriteError($"MethodCall: {Name}: An error occurred when writting to \"{filepath}\"");
                m_connectionlogger?.WriteError(e.Message);
                results.Add(e.Message);
            }
            finally
            {
                // The success text appears only when neither the else branch nor the catch
                // recorded a message; the flag is appended last on every path.
                if (!results.Any())
                {
                    results.Add(@"Method call was successful. No errors occurred.");
                }
                results.Add(success);
            }

            m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name} method call finished");
            return results;
        }

        

        public List<IDeviceItem> GetInputArguments()
        {
            // Matching is by substring anywhere in the key, the ItemID prefix included, and Cast
            // throws if a matched child does not also implement IDeviceItem.
            return Children.Where(k => k.Key.Contains(AttributeType.InputArgument.ToString()))
                .Select(s => s.Value).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Where(k => k.Key.Contains(AttributeType.OutputArgument.ToString()))
                .Select(s => s.Value).Cast<IDeviceItem>().ToList();
        }
    }
}
