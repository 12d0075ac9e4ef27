/*
 * Removes one calculation row from a per-server CSV file when invoked as a device method. The
 * constructor builds one writable input ("Name") and two read-only outputs ("Error", "Success"),
 * keyed under ItemID. Call takes the first argument as a string and first tries it as an XML
 * calculation item. If that fails, it treats the whole string as a row name, and it deletes
 * through the DeleteFromCSV overload that matches. The result list ends with the success flag,
 * preceded by an exception message or a fixed success text.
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
    public class CalculationRemove : IDeviceItem, IDeviceChild, IDeviceMethod, SystemMethod
    {
        private LogTracker m_connectionlogger = null;
        /// <summary>
        /// Supplies ExecutablePath, from which Call derives the CSV file name on every call.
        /// </summary>
        private DeviceWrapper m_device = null;
        public uint TypeDefinition { get; set; } = 0;

        /// <summary>
        /// ItemID is assigned before the argument builders run because each child key embeds it.
        /// </summary>
        public CalculationRemove(string name, string id, ItemProperties properties, LogTracker logger = null,
            DeviceWrapper device = null)
        {
            Name = name;
            ItemID = id;
            Enabled = false;
            Properties = properties;
            Children = new Dictionary<string, IDeviceChild>();

            m_connectionlogger = logger;
            m_device = device;

            CreateInputArguments();
            CreateOutputArguments();
            return;
        }

        private void CreateInputArguments()
        {
            // Call accepts either a plain name or the XML form of an item in this one argument.
            var inputname = "Name";
            var _formulaprop = new ItemProperties
                { DataType = typeof(string), Value = "", StatusCode = 0, Writeable = true, Description = "The name of the calculation item to remove." };
            var _formulaargs = new CalculationAttribute(inputname, $"{ItemID}.{AttributeType.InputArgument}.{inputname}", _formulaprop);
            Children.Add(_formulaargs.ItemID, _formulaargs);
            return;
        }

        private void CreateOutputArguments()
        {
            var inputname = "Error";
            var _formulaprop = new ItemProperties { DataType = typeof(string), Value = false, StatusCode = 0, Writeable = false, Description = "A message containing the error thrown during editing." };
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

        public void AddValueToQueue(object value)
        {
        }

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
        /// A missing or non-string first argument records no message, so the result is the success
        /// text followed by false; only the trailing flag shows whether a row was removed.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name} method call initiated... ");

            var results = new List<object>();
            var success = false;
            // The extension is stripped twice, so "Plant.Device.exe" becomes "Plant", giving
            // "Plant Calculations.csv" before GetCSVPath resolves where it lives.
            var filepath = CsvCalculationFile.GetCSVPath(Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(m_device.ExecutablePath)) + " Calculations.csv");
            try
            {
                m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Attempting to remove a calculation item from \"{filepath}\"");
                // FirstOrDefault gives null on an empty list, which fails the type pattern and
                // skips the deletion.
                if (inputarguments.FirstOrDefault() is string inputarg)
                {
                    m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Input argument is \"{inputarg}\"");
                    // Parsing is tried first, so a string that is valid item XML is never used as
                    // a literal name.
                    if (CsvCalculationFile.TryParseXml(inputarg, out var input))
                    {
                        m_connectionlogger?.WriteImportantInfo(
                            $"MethodCall: {Name}: Attempting to remove item \"{input.Name}\" [Type:{typeof(CsvCalculationFile).Name}] from \"{filepath}\"");
                        // success takes DeleteFromCSV's own result; the log line after it is
                        // written whatever that result is.
                        success = CsvCalculationFile.DeleteFromCSV(filepath, input);
                        m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Successfully removed \"{input.Name}\" to \"{filepath}\"");
                    }
                    else
                    {
                        m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Attempting to remove item \"{inputarg}\" from \"{filepath}\"");
                        // For example, "Tank1Level" does not parse as XML, so that text as given
                        // is passed on as the name to delete.
                        success = CsvCalculationFile.DeleteFromCSV(filepath, inputarg);
                        m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Successfully removed \"{inputarg}\" to \"{filepath}\"");
                    }

                }
            }
            catch (Exception e)
            {
                m_connectionlogger?.WriteError($"MethodCall: {Name}: An error occurred when remove an item from \"{filepath}\"");
                m_connectionlogger?.WriteError(e.Message);
                results.Add(e.Message);
            }
            finally
            {
                // The success text appears only when the catch recorded no message; the flag is
                // appended last on every path.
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
