/*
 * Edits one calculation row in a per-server CSV file when invoked as a device method, and keeps
 * the item written by the last XML-based edit. The constructor builds two writable inputs
 * ("Original", "Item") and two read-only outputs ("Error", "Success"), all keyed under ItemID.
 * Call accepts either exactly two arguments, the original name plus an XML item, or a longer
 * positional form carrying name, formula, type and rate. Each form goes to a different UpdateInCSV
 * overload. The result list always ends with the success flag, preceded by an exception message or
 * a fixed success text.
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
    public class CalculationEdit : IDeviceItem, IDeviceChild, IDeviceMethod, SystemMethod
    {
        /// <summary>
        /// Every use goes through the null-conditional operator, so a null logger only silences
        /// logging.
        /// </summary>
        private LogTracker m_connectionlogger = null;
        private DeviceWrapper m_device = null;
        /// <summary>
        /// Replaced with an empty dictionary at the start of each Call, so it only holds the item
        /// written by the most recent two-argument call, keyed by its original name.
        /// </summary>
        public Dictionary<string, CsvCalculationFile> EditedItems { get; set; } = new Dictionary<string, CsvCalculationFile>();
        public uint TypeDefinition { get; set; } = 0;
        /// <summary>
        /// ItemID is assigned before the builders run because every child key embeds it.
        /// </summary>
        public CalculationEdit(string name, string id, ItemProperties properties, LogTracker logger = null, DeviceWrapper device = null)
        {
            m_connectionlogger = logger;
            m_device = device;
            Name = name;
            ItemID = id;
            Enabled = false;
            Properties = properties;
            Children = new Dictionary<string, IDeviceChild>();

            CreateInputArguments();
            CreateOutputArguments();
            return;
        }
        /// <summary>
        /// "Original" names the row to change and "Item" carries its replacement as XML, matching
        /// the two-argument form of Call.
        /// </summary>
        private void CreateInputArguments()
        {
            var inputname = "Original";
            var _formulaprop = new ItemProperties
                { DataType = typeof(string), Value = "", StatusCode = 0, Writeable = true, Description = "The name of the target calculation item to edit" };
            var _formulaargs = new CalculationAttribute(inputname, $"{ItemID}.{AttributeType.InputArgument}.{inputname}", _formulaprop);
            Children.Add(_formulaargs.ItemID, _formulaargs);
            

            inputname = "Item";
            _formulaprop = new ItemProperties
                               { DataType = typeof(string), Value = "", StatusCode = 0, Writeable = true, Description = "The xml version of the calculation item." };
            _formulaargs = new CalculationAttribute(inputname, $"{ItemID}.{AttributeType.InputArgument}.{inputname}", _formulaprop);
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
        /// When the list is null or shorter than two, or the XML does not parse, no message is
        /// recorded. In those cases the result is the success text followed by false, so callers
        /// must read the trailing flag rather than the text.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name} method call initiated... ");

            EditedItems = new Dictionary<string, CsvCalculationFile>();
            var results = new List<object>();
            var success = false;
            // The extension is stripped twice, so "Plant.Device.exe" becomes "Plant", giving
            // "Plant Calculations.csv" before GetCSVPath resolves where it lives.
            var filepath = CsvCalculationFile.GetCSVPath(Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(m_device.ExecutablePath)) + " Calculations.csv");
            try
            {
                m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Attempting to edit a calculation item from \"{filepath}\"");
                // A null list makes the null-conditional comparison false, so the edit is skipped
                // without throwing.
                if (inputarguments?.Count >= 2)
                {
                    // The "as" casts give null for non-string values instead of throwing, and
                    // those nulls are passed on to the parse and update calls.
                    var original = inputarguments[0] as string;
                    var inputarg = inputarguments[1] as string;
                    m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Input arguments are original:\"{original}\" and name:\"{inputarg}\"");
                    if (inputarguments.Count == 2)
                    {
                        // A parse failure is only logged, not added to results, so success stays
                        // false with no error text.
                        if (CsvCalculationFile.TryParseXml(inputarg, out var input))
                        {
                            m_connectionlogger?.WriteImportantInfo(
                                $"MethodCall: {Name}: Attempting to edit item \"{input.Name}\" [Type:{typeof(CsvCalculationFile).Name}] from \"{filepath}\"");
                            // success takes UpdateInCSV's own result; the log line below is
                            // written whatever that result is.
                            success = CsvCalculationFile.UpdateInCSV(filepath, original, input);
                            // Recorded once the update returns, whether it reported true or false;
                            // an exception from UpdateInCSV skips this line.
                            EditedItems[original] = input;
                            m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Successfully updated \"{input.Name}\" from \"{filepath}\"");
                        }
                        else
                        {
                            m_connectionlogger?.WriteError($"MethodCall: {Name}: Could not successfully parse input arguments into a type \"{typeof(CsvCalculationFile).Name}\" object");

                        }
                    }
                    else if (inputarguments.Count > 2)
                    {
                        // Positions 2 to 4 are read by index, so this form needs at least five
                        // arguments. A shorter list, or a rate that is not a boxed int, throws
                        // into the catch and its message is returned.
                        var formula = inputarguments[2] as string;
                        var type = inputarguments[3] as string;
                        var rate = (int)inputarguments[4];
                        m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Input arguments are original:\"{original}\", name:\"{inputarg}\", formula:\"{formula}\", type:\"{type}\", rate:\"{rate}\"");
                        m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Attempting to edit item \"{original}\" [Type:{typeof(CsvCalculationFile).Name}] from \"{filepath}\"");
                        // Here inputarg is the new name as plain text rather than XML, and
                        // EditedItems is left empty.
                        success = CsvCalculationFile.UpdateInCSV(filepath, original, inputarg, formula, type, rate);
                        m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Successfully updated \"{original}\" from \"{filepath}\"");
                    }
                    
                }


            }
            catch (Exception e)
            {
                m_connectionlogger?.WriteError($"MethodCall: {Name}: An error occurred when editing an item from \"{filepath}\"");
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
