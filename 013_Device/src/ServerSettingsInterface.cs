/*
 * Builds a small browse tree for server settings: ServerSettingsBranch creates one
 * ServerSettingsEdit method node, which creates Command and Parameter inputs and Success and Error
 * outputs as ServerSettingsAttribute children. A client invokes Call with an integer command first
 * and an optional string parameter second. Call dispatches to restart, start or stop, to editing
 * or reading app settings, to reading an XML settings file, or to a service-install request. Every
 * Call result begins with a bool success flag, and SystemItem and ServerSettingsAttribute are
 * plain leaf nodes holding a value and a reference count.
 */
using Debugging;
using Device;
using Licensing;
using PlugIn;
using ItemProperties = PlugIn.ItemProperties;
using Resources;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Device
{
	/// <summary>
	/// Method node that owns its argument children and the device and logger handles its commands
	/// use.
	/// </summary>
	public class ServerSettingsEdit : IDeviceItem, IDeviceChild, IDeviceMethod, SystemMethod
	{
		public bool Enabled { get; set; }
		public ItemProperties Properties { get; set; }
		public int Refs { get; set; }

		/// <summary>
		/// Always reports Method; assignments are discarded.
		/// </summary>
		public ChildType Type { get => ChildType.Method; set => _ = value; }

		public uint TypeDefinition { get; set; } = 0;
		public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
		public string ItemID { get; set; }
		public string ServerID { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// Optional; every log call uses ?., so a null logger only silences logging.
		/// </summary>
		private readonly LogTracker m_connectionlogger;
		/// <summary>
		/// Optional in the constructor, but Restart, Start, Stop and the settings handlers
		/// dereference it, so with a null device those commands throw and Call reports the
		/// exception as a failed result.
		/// </summary>
		private readonly DeviceWrapper m_device;

		public ServerSettingsEdit(string name, string id, ItemProperties properties, LogTracker logger = null, DeviceWrapper device = null)
		{
			m_connectionlogger = logger;
			m_device = device;
			Name = name;
			ItemID = id;
			Enabled = false;
			Properties = properties;
			Children = new Dictionary<string, IDeviceChild>();
			// Inputs are added before outputs; each child's key is its ItemID, which embeds the
			// AttributeType value's text, and GetInputArguments and GetOutputArguments select
			// children by searching keys for that text.
			CreateInputArguments();
			CreateOutputArguments();
		}


		private void CreateInputArguments()
		{
			string itemName = "Command";
			// Command is the int that Call switches on; Parameter carries the string the handlers
			// read from the second argument slot.
			ServerSettingsAttribute deviceAttribute = new ServerSettingsAttribute(itemName, String.Format("{0}.{1}.{2}", ItemID, AttributeType.InputArgument, itemName), new ItemProperties()
			{
				DataType = typeof(int),
				Value = "",
				StatusCode = 0,
				Writeable = true,
				Description = "An integer representing the command type"
			});
			// Dictionary.Add throws on a repeated key, so the four item names must stay distinct.
			Children.Add(deviceAttribute.ItemID, deviceAttribute);

			itemName = "Parameter";
			deviceAttribute = new ServerSettingsAttribute(itemName, String.Format("{0}.{1}.{2}", ItemID, AttributeType.InputArgument, itemName), new ItemProperties()
			{
				DataType = typeof(string),
				Value = "",
				StatusCode = 0,
				Writeable = true,
				Description = "The argument accompanying the command call. Depending on the command, this could be an object serialized to a JSON, XML string, or a plain string argument"
			});
			Children.Add(deviceAttribute.ItemID, deviceAttribute);
		}

		private void CreateOutputArguments()
		{
			string itemName = "Success";
			// Output arguments are not writeable by clients.
			ServerSettingsAttribute deviceAttribute = new ServerSettingsAttribute(itemName, String.Format("{0}.{1}.{2}", ItemID, AttributeType.OutputArgument, itemName), new ItemProperties()
			{
				DataType = typeof(bool),
				Value = 0,
				StatusCode = 0,
				Writeable = false,
				Description = $"True if the configuration edited successfully."
			});
			Children.Add(deviceAttribute.ItemID, deviceAttribute);

			itemName = "Error";
			deviceAttribute = new ServerSettingsAttribute(itemName, String.Format("{0}.{1}.{2}", ItemID, AttributeType.OutputArgument, itemName), new ItemProperties()
			{
				DataType = typeof(string),
				Value = false,
				StatusCode = 0,
				Writeable = false,
				Description = $"A message containing the error thrown during editing."
			});
			Children.Add(deviceAttribute.ItemID, deviceAttribute);
		}

		/// <summary>
		/// CodeBase is a file URI, so it is turned into a path and unescaped (for example %20 back
		/// to a space); two GetDirectoryName calls then step from the assembly file to its folder
		/// and on to that folder's parent. For C:\App\bin\Device.dll the result is
		/// C:\App\Settings\Expert Configuration.xml.
		/// </summary>
		private string GetExeConfigurationPath()
		{
			string executablePath = Assembly.GetExecutingAssembly().CodeBase;
			UriBuilder uri = new UriBuilder(executablePath);
			string path = Uri.UnescapeDataString(uri.Path);
			string directoryPath = Path.GetDirectoryName(path);
			directoryPath = Path.GetDirectoryName(directoryPath);
			return Path.Combine(directoryPath, "Settings", "Expert Configuration.xml");
		}

		/// <summary>
		/// Ends the process with exit code 0 when the RunAsService setting is present and parses as
		/// true, or when the current process has any name other than the one checked below; only
		/// inside that named process is a Restart command raised instead, with a null sender. A
		/// setting value such as "yes" fails bool.TryParse and falls through to the name check.
		/// </summary>
		private void Restart()
		{
			if (m_device.ConfigurationSettings.TryGetValue("RunAsService", out string runAsService) && bool.TryParse(runAsService, out bool enabled) && enabled)
			{
				m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Restarting \"{m_device.Name}\" service");
				Environment.Exit(0);
			}
			else
			{
				if (Process.GetCurrentProcess().ProcessName != "OPC Expert")
				{
					m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Restarting \"{m_device.Name}\" service");
					Environment.Exit(0);
				}
				else
				{
					m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Sending restart request through command request handler.");
					m_device.CommandRequestHandler?.Invoke(null, new CommandEventArgs(CommandEventArgs.Command.Restart));
				}
			}
		}

		private void Start()
		{
			// Raises Start only if a handler is subscribed; with none nothing happens, yet Call
			// still reports success.
			m_device.CommandRequestHandler?.Invoke(null, new CommandEventArgs(CommandEventArgs.Command.Start));
		}
		private void Stop()
		{
			// Same as Start but with the Stop command.
			m_device.CommandRequestHandler?.Invoke(null, new CommandEventArgs(CommandEventArgs.Command.Stop));
		}
		/// <summary>
		/// With a non-empty string in arguments[1], that string must be a JSON object of string
		/// pairs; only keys already present in the file's appSettings are overwritten, others are
		/// ignored, and the file is saved. After the save the process may end by the same rules as
		/// Restart, in which case nothing is returned. Without a usable parameter, the device's
		/// ConfigurationSettings are returned as JSON instead of the file contents.
		/// </summary>
		public List<object> ApplicationsSettingsEditCall(List<object> arguments, out bool success)
		{
			List<object> results = new List<object>();
			success = false;
			bool obtainedArguments = false;
			try
			{
				if (arguments.Count > 1 && arguments[1] is string argument0 && !string.IsNullOrEmpty(argument0))
				{
					// ExecutablePath is mapped directly as the config file and opened as given.
					Configuration exeConfigurationCopy = ConfigurationManager.OpenMappedExeConfiguration(
					new ExeConfigurationFileMap
					{
						ExeConfigFilename = m_device.ExecutablePath
					}, userLevel: ConfigurationUserLevel.None);
					if (argument0.JsonTryParseTo(out Dictionary<string, string> values))
					{
						foreach (var setting in values)
						{
							// The key match is case-sensitive, so a key differing only in case is
							// skipped.
							if (exeConfigurationCopy.AppSettings.Settings.AllKeys.Contains(setting.Key))
							{
								exeConfigurationCopy.AppSettings.Settings[setting.Key].Value = setting.Value;
							}
						}
						// success is set before the read-back below, whose JSON failure sets it
						// false again.
						exeConfigurationCopy.Save();
						success = true;
						obtainedArguments = true;
						m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Successfully overwritten configuration file \"{m_device.ExecutablePath}\"");
						// Repeats the decision in Restart: exit when running as a service or under
						// another process name, otherwise request a restart and go on to read the
						// file back.
						if (m_device.ConfigurationSettings.TryGetValue("RunAsService", out string runAsService) && bool.TryParse(runAsService, out bool enabled) && enabled)
						{
							m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Restarting \"{m_device.Name}\" service");
							Environment.Exit(0);
						}
						else
						{
							if (Process.GetCurrentProcess().ProcessName != "OPC Expert")
							{
								m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Restarting \"{m_device.Name}\" service");
								Environment.Exit(0);
							}
							else
							{
								m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Sending Restart through command request handler.");
								m_device.CommandRequestHandler?.Invoke(null, new CommandEventArgs(CommandEventArgs.Command.Restart));
							}
						}
					}
					else
					{
						m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Could not successfully write to configuration file. Unable to parse arguments as {typeof(KeyValuePair<string, string>).Name}");
					}
				}
				// The file is re-read only after a save that did not end the process; a parse
				// failure, an empty parameter or a missing file all lead to the in-memory branch
				// below.
				if (obtainedArguments && File.Exists(m_device.ExecutablePath))
				{
					m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Reading configuration file \"{m_device.ExecutablePath}\"");
					Dictionary<string, string> appAppSettings = new Dictionary<string, string>();
					Configuration exeConfigurationCopy = ConfigurationManager.OpenMappedExeConfiguration(
					new ExeConfigurationFileMap
					{
						ExeConfigFilename = m_device.ExecutablePath
					}, userLevel: ConfigurationUserLevel.None);
					// Copies every appSettings entry into a plain dictionary so it can be
					// serialized to JSON.
					foreach (KeyValueConfigurationElement setting in exeConfigurationCopy.AppSettings.Settings)
					{
						appAppSettings[setting.Key] = setting.Value;
					}
					string exeConfigJson = null;
					if (appAppSettings.TryParseToJson(out exeConfigJson))
					{
						results.Add(exeConfigJson);
						success = true;
						m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Successfully read configuration file \"{m_device.ExecutablePath}\"");
					}
					else
					{
						m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Unable to parse Application Settings collection into JSON format string.");
						success = false;
					}
				}
				else
				{
					if (!File.Exists(m_device.ExecutablePath))
					{
						m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Configuration file does not exist \"{m_device.ExecutablePath}\". Will return application settings from memory cache.");
					}
					Dictionary<string, string> appAppSettings = m_device.ConfigurationSettings;
					string appAppSettingsJson = null;
					if (appAppSettings.TryParseToJson(out appAppSettingsJson))
					{
						results.Add(appAppSettingsJson);
						success = true;
						m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Successfully read configuration from {typeof(DeviceWrapper).Name}.{nameof(m_device.ConfigurationSettings)}");
					}
					else
					{
						m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Unable to parse Application Settings from {typeof(DeviceWrapper).Name}.{nameof(m_device.ConfigurationSettings)} into JSON format string.");
						success = false;
					}
				}
			}
			catch (Exception ex)
			{
				m_connectionlogger?.WriteError($"MethodCall: {Name}: An error occurred when editing an item from \"{this.ItemID}\"");
				m_connectionlogger?.WriteError(ex.Message);
				// The exception message becomes the result; success keeps its last assigned value,
				// which is true if the failure came after the save.
				results.Add(ex.Message);
			}
			return results;
		}

		public List<object> ApplicationConfigurationEditCall(List<object> arguments, out bool success)
		{
			List<object> results = new List<object>();
			success = false;
			try
			{
				if (arguments.Count > 1 && arguments[1] is string argument0 && !string.IsNullOrEmpty(argument0))
				{
				}
			}
			catch (Exception ex)
			{
				m_connectionlogger?.WriteError($"MethodCall: {Name}: An error occurred when editing an item from \"{this.ItemID}\"");
				m_connectionlogger?.WriteError(ex.Message);
				results.Add(ex.Message);
			}
			return results;
		}

		/// <summary>
		/// Without a non-empty string parameter, returns the whole text of the XML file found by
		/// GetExeConfigurationPath, or nothing when that file is absent; both cases set success
		/// true.
		/// </summary>
		public List<object> ExpertConfigurationEditCall(List<object> arguments, out bool success)
		{
			List<object> results = new List<object>();
			success = false;
			try
			{
				if (arguments.Count > 1 && arguments[1] is string argument0 && !string.IsNullOrEmpty(argument0))
				{
					string path = GetExeConfigurationPath();
				}
				else
				{
					string path = GetExeConfigurationPath();
					if (File.Exists(path))
					{
						m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Reading configuration file \"{path}\"");
						string xml = File.ReadAllText(path);
						results.Add(xml);
					}
					else
					{
						m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Configuration file does not exist \"{path}\"");
					}
				}
				success = true;
			}
			catch (Exception ex)
			{
				m_connectionlogger?.WriteError($"MethodCall: {Name}: An error occurred when editing an item from \"{this.ItemID}\"");
				m_connectionlogger?.WriteError(ex.Message);
				results.Add(ex.Message);
			}
			return results;
		}

		/// <summary>
		/// arguments[1] is indexed directly, so a call carrying only the command throws
		/// ArgumentOutOfRangeException, caught below. The parameter must be JSON with Username and
		/// Password keys; a missing key throws KeyNotFoundException and the call fails. A parameter
		/// that is not a string or does not parse sends nothing but still reports success.
		/// </summary>
		public List<object> InstallAsAServiceCall(List<object> arguments, out bool success)
		{
			List<object> results = new List<object>();
			success = false;
			try
			{
				if (arguments[1] is string argument0 && argument0.JsonTryParseTo(out Dictionary<string, string> credentials))
				{
					m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name}: Sending InstallAsAService through command request handler.");
					m_device.CommandRequestHandler?.Invoke(null, new CommandEventArgs(CommandEventArgs.Command.InstallAsAService, credentials["Username"], credentials["Password"]));
				}
				success = true;
			}
			catch (Exception ex)
			{
				m_connectionlogger?.WriteError($"MethodCall: {Name}: An error occurred when editing an item from \"{this.ItemID}\"");
				m_connectionlogger?.WriteError(ex.Message);
				results.Add(ex.Message);
			}
			return results;
		}

		/// <summary>
		/// A string parameter that parses as an information pack supplies name, company, phone and
		/// email to SetActivationInformation, and the returned code is the result; a non-string
		/// parameter passes empty strings for every field. A string that fails to parse returns no
		/// code but still reports success.
		/// </summary>
		public List<object> RequestEafFileCall(List<object> arguments, out bool success)
		{
			List<object> results = new List<object>();
			success = false;
			try
			{
				if (arguments[1] is string argument0)
				{
					if (argument0.JsonTryParseTo<LicenseManager.InformationPack>(out LicenseManager.InformationPack informationPack))
					{
						string code = LicenseManagerStatic.SetActivationInformation(informationPack.Name, informationPack.Company, informationPack.Phone, informationPack.Email, string.Empty, false, null, null);
						results.Add(code);
					}
					success = true;
				}
				else
				{
					string code = LicenseManagerStatic.SetActivationInformation(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, null, null);
					results.Add(code);
					success = true;
				}
			}
			catch (Exception ex)
			{
				m_connectionlogger?.WriteError($"MethodCall: {Name}: An error occurred when reading OPC Expert Activation file from \"{this.ItemID}\"");
				m_connectionlogger?.WriteError(ex.Message);
				results.Add(ex.Message);
			}
			return results;
		}
		/// <summary>
		/// Copies the parsed information pack into LicenseManagerStatic.Information, applies it,
		/// then forces a license check whose return value becomes success; a reboot hint adds an
		/// explanatory message. A string that does not parse, or a non-string parameter, is only
		/// logged and leaves success false.
		/// </summary>
		public List<object> ActivateOPCExpert(List<object> arguments, out bool success)
		{
			List<object> results = new List<object>();
			success = false;
			try
			{
				if (arguments[1] is string argument0)
				{
					if (argument0.JsonTryParseTo<LicenseManager.InformationPack>(out LicenseManager.InformationPack informationPack))
					{
						m_connectionlogger?.WriteImportantInfo($"Attempting to activate OPC Expert with {typeof(LicenseManager.InformationPack).Name} \"{argument0}\"");
						LicenseManagerStatic.Information = informationPack;
						LicenseManagerStatic.SetActivationInfoStatic(LicenseManagerStatic.Information);
						success = LicenseManagerStatic.ForceLicenseCheck(out string errorMessage, out bool suggestReboot);
						if (suggestReboot)
						{
							results.Add($"ForceLicenseCheck [Reboot suggested]: There was an error trying to get the activation information.{Environment.NewLine}{Environment.NewLine}Please reboot the computer and try again. Contact LORSATO for further support.");
						}
					}
					else
					{
						m_connectionlogger?.WriteImportantInfo("Attempting to activate OPC Expert with activation code");
					}
				}
				else
				{
					m_connectionlogger?.WriteImportantInfo("Arguments did not contain a valid activation code.");
				}
			}
			catch (Exception ex)
			{
				m_connectionlogger?.WriteError($"MethodCall: {Name}: An error occurred when activation OPC Expert from \"{this.ItemID}\"");
				m_connectionlogger?.WriteError(ex.Message);
				results.Add(ex.Message);
			}
			return results;
		}
		public void AddValueToQueue(object value)
		{
			// Method nodes take no queued values.
			throw new NotSupportedException();
		}

		public List<IDeviceChild> Browse()
		{
			// Returns a new list on each call, so callers can change it without touching Children.
			return  Children.Values.ToList();
		}

		public int DecreaseRef()
		{
			// The count never drops below zero; extra releases are ignored.
			if (Refs > 0) Refs--;
			return Refs;
		}

		public int IncreaseRef()
		{
			Refs++;
			return Refs;
		}

		public void SetValue(object value)
		{
			// The two timestamps come from separate DateTime.UtcNow reads, so they can differ by a
			// few ticks.
			this.Properties.ServerTimestamp = DateTime.UtcNow;
			this.Properties.SourceTimestamp = DateTime.UtcNow;
			this.Properties.Value = value;
		}

		/// <summary>
		/// The first argument must be a boxed int: a long, a string such as "1", or an empty list
		/// skips the switch and leaves success false. Commands 1, 2 and 3 restart, stop and start;
		/// 4, 5, 6 and 7 pass the whole argument list to the matching handler, which reads its
		/// parameter from index 1.
		/// </summary>
		public List<object> Call(List<object> arguments)
		{
			m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name} method call initiated... ");
			List<object> results = new List<object>();
			bool success = false;
			int command = default;
			try
			{
				var firstArgument = arguments.FirstOrDefault() as object;
				if (firstArgument is int commandArgument)
				{
					command = commandArgument;
					switch (command)
					{
						case 1:
							Restart();
							success = true;
							break;
						case 3:
							Start();
							success = true;
							break;
						case 2:
							Stop();
							success = true;
							break;
						case 4:
							results = ApplicationsSettingsEditCall(arguments, out success);
							break;
						case 5:
							results = ApplicationConfigurationEditCall(arguments, out success);
							break;
						case 6:
							results = ExpertConfigurationEditCall(arguments, out success);
							break;
						case 7:
							results = InstallAsAServiceCall(arguments, out success);
							break;
						case 8:
							// Commands 8 and 9, and any unlisted number, run nothing and leave
							// success false.
							break;
						case 9:
							break;
						default:
							break;
					}
				}
			}
			catch (Exception ex)
			{
				m_connectionlogger?.WriteError($"MethodCall: {Name}: An error occurred when processing method call from \"{this.ItemID}\"");
				m_connectionlogger?.WriteError(ex.Message);
				results.Add(ex.Message);
			}
			finally
			{
				// Runs after an exception too: a default message fills an empty list, then the
				// flag goes to index 0. Command 2 with a handler yields [true, "Method call was
				// successful. No errors occurred."]; a thrown error yields [false, message]. A
				// restart that ends the process returns nothing.
				if (!results.Any())
				{
					results.Add("Method call was successful. No errors occurred.");
				}
				results.Insert(0, success);
			}
			m_connectionlogger?.WriteImportantInfo($"MethodCall: {Name} method call finished");
			return results;
		}

		public List<IDeviceItem> GetInputArguments()
		{
			// Selection is a substring match on the key, so any key containing the InputArgument
			// text counts; Cast throws InvalidCastException if a matched child is not an
			// IDeviceItem.
			return Children.Where(k => k.Key.Contains(AttributeType.InputArgument.ToString())).Select(s => s.Value).Cast<IDeviceItem>().ToList();
		}

		public List<IDeviceItem> GetOutputArguments()
		{
			// Same selection using the OutputArgument text.
			return Children.Where(k => k.Key.Contains(AttributeType.OutputArgument.ToString())).Select(s => s.Value).Cast<IDeviceItem>().ToList();
		}
	}

	/// <summary>
	/// Leaf item holding a value and a reference count; its Children stay empty unless something
	/// adds to them.
	/// </summary>
	public class SystemItem : IDeviceItem, IDeviceChild
	{
		public uint TypeDefinition { get; set; } = 0;

		public SystemItem(string name, string itemid, ItemProperties properties)
		{
			Name = name;
			ItemID = itemid;
			Enabled = false;
			Properties = properties;
			Children = new Dictionary<string, IDeviceChild>();
		}

		public bool Enabled { get; set; }
		public string ItemID { get; set; }
		public string ServerID { get; set; }
		public string Name { get; set; }
		public ItemProperties Properties { get; set; }
		public int Refs { get; set; }
		public Dictionary<string, IDeviceChild> Children { get; set; }
		public ChildType Type { get => ChildType.Item; set => _ = value; }

		public void AddValueToQueue(object value)
		{
			throw new NotSupportedException();
		}

		public List<IDeviceChild> Browse()
		{
			return this.Children.Values.ToList();
		}

		public int DecreaseRef()
		{
			if (Refs > 0) Refs--;

			return Refs;
		}

		public int IncreaseRef()
		{
			Refs++;

			return Refs;
		}

		public void SetValue(object value)
		{
			// Unlike ServerSettingsEdit.SetValue, only the value changes; the timestamps are left
			// as they were.
			this.Properties.Value = value;
		}
	}

	/// <summary>
	/// Argument node created by ServerSettingsEdit for each input and output; it stores its
	/// properties and always reports itself as an Attribute.
	/// </summary>
	public class ServerSettingsAttribute : IDeviceItem, IDeviceChild
	{
		public uint TypeDefinition { get; set; } = 0;

		public ServerSettingsAttribute(string name, string itemid, ItemProperties properties)
		{
			Name = name;
			ItemID = itemid;
			Enabled = false;
			Properties = properties;
			Children = new Dictionary<string, IDeviceChild>();
		}


		public bool Enabled { get; set; }
		public string ItemID { get; set; }
		public string ServerID { get; set; }
		public string Name { get; set; }
		public ItemProperties Properties { get; set; }
		public int Refs { get; set; }
		public Dictionary<string, IDeviceChild> Children { get; set; }
		public ChildType Type { get => ChildType.Attribute; set => _ = value; }

		public void AddValueToQueue(object value)
		{
			throw new NotSupportedException();
		}

		public List<IDeviceChild> Browse()
		{
			return this.Children.Values.ToList();
		}

		public int DecreaseRef()
		{
			if (Refs > 0) Refs--;

			return Refs;
		}

		public int IncreaseRef()
		{
			Refs++;

			return Refs;
		}

		public void SetValue(object value)
		{
			// As in SystemItem, the value changes and the timestamps do not.
			this.Properties.Value = value;
		}
	}

	/// <summary>
	/// Folder node at the given browse path; it holds the ServerSettingsEdit method and has no
	/// value or reference count.
	/// </summary>
	public class ServerSettingsBranch : IDeviceChild
	{
		public Dictionary<string, IDeviceChild> Children { get; set; }
		public string ItemID { get; set; }
		public string ServerID { get; set; }
		public string Name { get; set; }
		public ChildType Type { get => ChildType.Branch; set => _ = value; }

		public uint TypeDefinition { get; set; } = 0;

		private readonly LogTracker m_connectionlogger;
		private readonly DeviceWrapper m_device;

		public ServerSettingsBranch(string name, string browsepath, LogTracker logger = null, DeviceWrapper device = null)
		{
			m_connectionlogger = logger;
			m_device = device;
			Name = name;
			ItemID = browsepath;
			Children = new Dictionary<string, IDeviceChild>();
			// Children must exist before CreateMethods adds to it; the logger and device pass on
			// to the method node, which needs the device for its commands.
			CreateMethods();
		}


		private void CreateMethods()
		{
			var properties = new ItemProperties()
			{
				DataType = typeof(string),
				Value = "",
				StatusCode = 0,
				Writeable = false,
				Description = $"Edit's the server's application settings in the executable configuration file (exe.config)"
			};
			string itemname = "ServerSettingsEdit";
			// The method's ID is the branch path plus its name: browse path "Server.Settings"
			// gives "Server.Settings.ServerSettingsEdit".
			string itemid = $"{this.ItemID}.{itemname}";
			var serverSettingsEdit = new ServerSettingsEdit(itemname, itemid, properties, m_connectionlogger, m_device);
			this.Children.Add(serverSettingsEdit.ItemID, serverSettingsEdit);
		}


		public List<IDeviceChild> Browse()
		{
			// Returns a fresh list of the children on each call.
			return this.Children.Values.ToList();
		}

	}
}
