/*
 * Exposes license activation as a callable method item. The constructor registers two string input
 * arguments and two output arguments (Success and Message) as DataAttribute children, keyed by
 * ItemID plus a suffix, and Browse and the two argument queries read them back from Children. Call
 * parses the first call argument as JSON into a LicenseManager.InformationPack, stores it through
 * SetActivationInfoStatic and then runs ForceLicenseCheck. When the check succeeds, Call starts a
 * background task that waits three seconds, kills the expert services, starts the executable of a
 * process looked up by name, and exits the current process. Call always returns a list whose first
 * element is the activation result and whose remaining elements are message strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PlugIn;
using static CommonInterfaces.Interfaces;
using static Resources.JResourceExtensions;
using static Interface.Implimentations.DataAttribute;
using static Licensing.LicenseManagerStatic;
using Licensing;
using System.Threading;
using System.IO;
using Debugging;

namespace Interface.Implimentations
{
    public class DMActivateSingleLicense : IDeviceItem, IDeviceChild, IDeviceMethod
    {
        Resources.InterProcess.DataPool m_datapool;

        public bool Enabled { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        /// <summary>
        /// Kept by IncreaseRef and DecreaseRef, and DecreaseRef never takes it below zero.
        /// </summary>
        public int Refs { get; set; } = 0;
        /// <summary>
        /// The setter discards its value, so Type always reads ChildType.Method.
        /// </summary>
        public ChildType Type { get => ChildType.Method; set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public uint TypeDefinition { get; set; } = 0;
        /// <summary>
        /// Argument items keyed by their ItemID (the method ItemID, then ".", then a suffix). The
        /// constructor fills it once, and both argument queries filter this one collection by
        /// AttributeType.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        public DMActivateSingleLicense(string name, string id, Resources.InterProcess.DataPool datapool, ItemProperties properties)
        {
            Name = name;
            m_datapool = datapool;
            ItemID = id;
            // A null properties argument is replaced by an empty ItemProperties, so Properties is
            // not null after construction.
            Properties = properties == null ? new ItemProperties() : properties;
            // Inputs are registered before outputs. Children.Add throws ArgumentException on a
            // duplicate key, so every argument suffix must differ within this method.
            CreateInputArguments();
            CreateOutputArguments();
        }
        private void CreateInputArguments()
        {
            // String Parameter
            {
                // Describes position 0 of the call's argument list, which is the only position
                // Call reads. Its Description is quoted back to the caller when parsing fails.
                var attributeProperty = new ItemProperties { DataType = typeof(string), Value = false, StatusCode = 0, Writeable = false, Description = "String that represents the activation code or the JSON form of the activation information packet." };
                // The display name and the key differ: with ItemID "Lic.Activate", the key becomes
                // "Lic.Activate.String Parameter" while the name stays "Information Packet
                // Parameter".
                var att = new DataAttribute("Information Packet Parameter", ItemID + ".String Parameter", AttributeItems.InputArgument, attributeProperty);
                Children.Add(att.ItemID, att);
            }

            // EAF Parameter
            {
                var attributeProperty = new ItemProperties { DataType = typeof(string), Value = false, StatusCode = 0, Writeable = false, Description = "This represents the EAF string from the client side. This may or may not be the same EAF from the retrieve calls as the client side might have updated the information paramters (such as Name, Email, Company Name and Phone Number).", };
                var att = new DataAttribute("EAF Parameter", ItemID + ".EAF Parameter", AttributeItems.InputArgument, attributeProperty);
                Children.Add(att.ItemID, att);
            }
        }
        private void CreateOutputArguments()
        {
            // Success Output
            {
                // The output slots mirror the list Call returns: position 0 holds the bool
                // activation result, and the positions after it carry message strings.
                var success = "Success";
                var prop = new ItemProperties { DataType = typeof(bool), Value = 0, StatusCode = 0, Writeable = false, Description = "True if the configuration edited successfully." };
                var att = new DataAttribute(success, ItemID + "." + success, AttributeItems.OutputArgument, prop);
                Children.Add(att.ItemID, att);
            }

            // Message Output
            {
                var message = "Message";
                var prop = new ItemProperties { DataType = typeof(string), Value = false, StatusCode = 0, Writeable = false, Description = "A message containing the error thrown during editing." };
                var att = new DataAttribute(message, ItemID + "." + message, AttributeItems.OutputArgument, prop);
                Children.Add(att.ItemID, att);
            }
        }
        /// <summary>
        /// ToList builds a new list, so adding or removing entries in the returned list leaves
        /// Children unchanged.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }
        /// <summary>
        /// Runs parse, store and check in sequence, catches any exception from these steps as a
        /// message, and lets the finally block shape the result. For example, the text "abc" gives
        /// [false, "Error: The input string "abc" could not be parsed..."], and a clean successful
        /// check gives [true, "MethodCall: ...: Activation was successful. No errors occurred."].
        /// </summary>
        public List<object> Call(List<object> arguments)
        {
            List<object> messages = new List<object>();
            bool successfulActivation = false;

            try
            {
                // Get the Input Arguments:
                var activationString = arguments.FirstOrDefault() as string;

                // The as-cast yields null for an empty list, a null first argument or a non-string
                // first argument. In those cases the whole activation block is skipped.
                if (activationString != null)
                {
                    LicenseManager.InformationPack information;
                    // JsonTryParseTo reports success through its bool result and fills information
                    // through the out parameter. A false result leads to the parse-error message
                    // in the else branch.
                    if (activationString.JsonTryParseTo<LicenseManager.InformationPack>(out information) == true)
                    {
                        LogTrace.WriteImportantInfo("Attempting to activate OPC Expert with the supplied license key.");

                        // The parsed pack is assigned to Information, and that value is then
                        // passed to SetActivationInfoStatic, so the stored activation info comes
                        // from this call's input.
                        Information = information;
                        LicenseManagerStatic.SetActivationInfoStatic(Information);
                        LogTrace.WriteImportantInfo("Successfully set activation information in registry.");

                        LogTrace.WriteImportantInfo("Attempting to check license...");
                        // successfulActivation stays false unless ForceLicenseCheck returns true.
                        // needsReboot is handled separately, so a reboot message can accompany
                        // either result.
                        successfulActivation = ForceLicenseCheck(out string description, out bool needsReboot);
                        LogTrace.WriteImportantInfo("Successfully checked license");

                        if (needsReboot)
                        {
                            messages.Add($"ForceLicenseCheck [Reboot suggested]: There was an error trying to get the activation information.{Environment.NewLine}{Environment.NewLine}Please reboot the computer and try again. Contact LORSATO for further support.");
                            LogTrace.WriteImportantInfo($"ForceLicenseCheck [Reboot suggested]: There was an error trying to get the activation information.{Environment.NewLine}{Environment.NewLine}Please reboot the computer and try again. Contact LORSATO for further support.");
                        }

                        if (successfulActivation)
                        {
                            LogTrace.WriteImportantInfo("Successfully licensed with the supplied key.");
                            LogTrace.WriteImportantInfo($"Attempting to kill and restart OPC Expert processes.");
                            
                            // Try to restart the program at this point, with tiny delay

                            Task.Run
                            (
                                () =>
                                {
                                    // The task is not awaited: Call returns its result list right
                                    // away while these steps run on a thread-pool thread. An
                                    // exception at any step ends the task through the empty catch,
                                    // so the later steps, including Environment.Exit, do not run.
                                    try
                                    {
                                        // The 3000 ms sleep leaves three seconds between Call
                                        // returning and the services being killed.
                                        Thread.Sleep(3000);
                                        LogTrace.WriteImportantInfo("Killing all OPC Expert services and processes.");
                                        CommonInterfaces.Interfaces.KillAllExpertServices();

                                        // The lookup happens after the kill. If no process with
                                        // this name is found, or its executable file does not
                                        // exist, the start is skipped and the code goes straight
                                        // to the exit step.
                                        var expert = System.Diagnostics.Process.GetProcessesByName("OPC Expert").FirstOrDefault();
                                        if( expert != null && File.Exists(expert.MainModule.FileName) ) 
                                        {
                                            LogTrace.WriteImportantInfo("Starting process \"" + expert.ProcessName+ "\" from \""+ expert.MainModule.FileName + "\"");
                                            // Starts a new instance from the same executable path
                                            // before this process exits.
                                            System.Diagnostics.Process.Start(expert.MainModule.FileName);
                                        }

                                        // Used only for its name in the log line.
                                        // Environment.Exit(0) then ends this process with exit
                                        // code 0.
                                        var currentProcess = System.Diagnostics.Process.GetCurrentProcess();

                                        LogTrace.WriteImportantInfo("Shutting down current process: \"" + currentProcess.ProcessName + "\"");
                                        Environment.Exit(0);
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            );
                        }
                        else
                        {
                            LogTrace.WriteImportantInfo($"Activation call was not successful. Double-check licensing information and activation code.");
                        }
                    }
                    else
                    {
                        // Here successfulActivation is still false, so the final list is [false,
                        // this text]. The first input argument's Description shows the caller the
                        // expected format.
                        messages.Add($"Error: The input string \"{activationString}\" could not be parsed correctly. Please refer to the input item's descripton: \"{GetInputArguments().FirstOrDefault().Properties.Description}\"");
                    }
                }
            }
            catch (Exception err)
            {
                // err is formatted with its ToString(), so its type, message and stack trace end
                // up in the returned message.
                messages.Add($"MethodCall: {Name}: An error occurred when activating OPC Expert from \"{ItemID}\". Error: {err}");
            }
            finally
            {
                // If no errors, send success message:
                if(!messages.Any()) 
                {
                    // Added only when no earlier step produced a message, so the returned list
                    // always holds at least one string after the bool.
                    messages.Add($"MethodCall: {Name}: Activation was successful. No errors occurred.");
                }
                // Inserted after all messages are collected, which shifts the strings to positions
                // 1 onward. Callers read the bool at index 0.
                messages.Insert(0, successfulActivation); 
            }

            return messages;
        }
        /// <summary>
        /// Every child must be a DataAttribute. For any other type, the as-cast yields null and
        /// reading AttributeType throws NullReferenceException.
        /// </summary>
        public List<IDeviceItem> GetInputArguments()
        {
            // Return the child items that are specifically marked as input arguments
            return (from c in Children.Values where (c as DataAttribute).AttributeType == AttributeItems.InputArgument select (IDeviceItem)c).ToList();
        }
        public List<IDeviceItem> GetOutputArguments()
        {
            // Return the child items that are specifically marked as output arguments
            return (from c in Children.Values where (c as DataAttribute).AttributeType == AttributeItems.OutputArgument select (IDeviceItem)c).ToList();
        }
        /// <summary>
        /// Returns the count after the change and stops at zero. For example, 1 goes to 0 and
        /// returns 0, and a further call also returns 0.
        /// </summary>
        public int DecreaseRef()
        {
            if (Refs > 0) Refs--;
            return Refs;
        }
        /// <summary>
        /// Has no upper bound and returns the count after the increment.
        /// </summary>
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }
        public void SetValue(object value)
        {
        }
        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }
    }
}
