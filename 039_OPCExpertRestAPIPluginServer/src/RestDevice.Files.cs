/*
 * Serves REST requests against OPC Expert data and HMI files: batched item writes to UA servers,
 * two SQL endpoints, and read, save, delete and browse operations over the HmiFilesDirectory and
 * HmiDraftsDirectory folders. Every handler except SqlRequestRead first calls
 * HandleHttpRequestContext and returns AutheticationFailed when it rejects the request. The file
 * and draft handlers then make sure their base directory exists and pass each client-supplied name
 * through ResolvePathWithin before touching the disk. Errors are logged through Utilities.WriteLog
 * where the handler does so. The exception object itself is returned only when APIDebugMode is
 * set; otherwise a message string is returned.
 */
using CommonInterfaces;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using PlugIn;
using Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Owin;
using System.Xml.Serialization;

namespace OPC_Expert_Rest_API_Plugin_Server
{
	/// <summary>
	/// OPC Expert Rest API Plugin Server
	/// </summary>
	public partial class RestDevice : IDevice, IXmlSerializable
	{
		#region Public Definitions
		/// <summary>
		/// A fresh identifier is generated for every instance, so it changes on each construction
		/// unless it is assigned afterwards.
		/// </summary>
		public Guid UniqueID { get; set; } = Guid.NewGuid();

		public string Name { get; set; } = "OPC Expert Rest API Server";

		public Dictionary<string, string> ConfigurationSettings { get; set; } = new Dictionary<string, string>();

		#region Standard DataStructures
		Dictionary<string, IDeviceChild> ChildrenHierarchy { get; set; } = new Dictionary<string, IDeviceChild>();
		#endregion

		#region Plugin Defined DataStructures
		public Dictionary<string, EBranch> BranchReferenceCollection = new Dictionary<string, EBranch>();
		public Dictionary<string, EItem> ItemLookUpByBrowsePath = new Dictionary<string, EItem>();
		public Dictionary<string, EItem> ItemLookUpByRequestIdentifier = new Dictionary<string, EItem>();
		public Dictionary<string, Dictionary<string, EItem>> ItemReferenceCollection = new Dictionary<string, Dictionary<string, EItem>>();
		public Dictionary<string, List<string>> EItemSubscriptions = new Dictionary<string, List<string>>();
		public Dictionary<EItem, DateTime> EItemSubscriptionTimestamps = new Dictionary<EItem, DateTime>();
		public JSubscriptionCollection JSubscriptionCollection = new JSubscriptionCollection();
		public Dictionary<string, EItem> AllExpertServerItems = new Dictionary<string, EItem>();
		public Dictionary<string, EBranch> AllExpertServerBranches = new Dictionary<string, EBranch>();
		public Dictionary<UAServer, Dictionary<string, EItem>> AllExpertServers = new Dictionary<UAServer, Dictionary<string, EItem>>();
		public Dictionary<string, EItem> HistoricalItems = new Dictionary<string, EItem>();
		public Dictionary<string, ENetwork> NetworkCollection = new Dictionary<string, ENetwork>();
		public Dictionary<string, EItem> ItemArchiveCollection = new Dictionary<string, EItem>();
		public Dictionary<string, EItem> ItemArchiveCollectionByPath = new Dictionary<string, EItem>();
		public Dictionary<string, Dictionary<string, EItem>> ItemCollection = new Dictionary<string, Dictionary<string, EItem>>();
		public Dictionary<string, EItem> ItemCollectionByPath = new Dictionary<string, EItem>();
		public Dictionary<string, EBranch> BranchCollectionByPath = new Dictionary<string, EBranch>();
		public Dictionary<string, Dictionary<string, DateTime>> EItemSubscribscriptions = new Dictionary<string, Dictionary<string, DateTime>>();
		public Dictionary<string, EComputer> ComputerCollection = new Dictionary<string, EComputer>();
		public Dictionary<string, EServer> ServerCollection = new Dictionary<string, EServer>();
		public Dictionary<string, EBranch> BranchCollection = new Dictionary<string, EBranch>();
		public Dictionary<string, Dictionary<string, UAServerMimic>> UAServerMimicCollection = new Dictionary<string, Dictionary<string, UAServerMimic>>();
		public Dictionary<EItem, string> ItemPathStringCollection = new Dictionary<EItem, string>();
		public JSubscriptionCollectionOLD SubscriptionCollection = new JSubscriptionCollectionOLD();
		public Dictionary<string, List<string>> SubscriptionHostNames = new Dictionary<string, List<string>>();
		public Dictionary<string, string> PluginIdentifiers = new Dictionary<string, string>();
		public Dictionary<string, string> PluginServers = new Dictionary<string, string>();
		public Dictionary<string, string> PluginComputers = new Dictionary<string, string>();
		public Dictionary<string, Dictionary<string, string>> ItemIdentifiers = new Dictionary<string, Dictionary<string, string>>();
		public Dictionary<string, Dictionary<string, string>> ServerIdentifiers = new Dictionary<string, Dictionary<string, string>>();
		public Dictionary<string, Dictionary<string, string>> ComputerIdentifiers = new Dictionary<string, Dictionary<string, string>>();
		public Dictionary<string, EBranch> BranchLookUp = new Dictionary<string, EBranch>();
		#endregion
		#endregion

		/// <summary>
		/// When true, the catch blocks below hand the caught Exception back to the caller instead
		/// of a short message string.
		/// </summary>
		public bool APIDebugMode { get; private set; } = false;
		#region Private Definitions
		object datapool_lock = new object();
		object computer_collection_lock = new object();
		object item_collection_lock = new object();

		List<Resource> ResourcesList = new List<Resource>();
		System.Timers.Timer ItemSubscriptionTracker = new System.Timers.Timer();
		object ReferenceLock = new object();
		EComputer.BrowseType DefaultBrowseType { get; set; } = (EComputer.BrowseType)642;
		int SubscriptionRate { get; set; } = 1000;
		bool AsyncSubscription { get; set; } = true;

		public int HttpPort { get; private set; } = 0;
		public int HttpsPort { get; private set; } = 0;
		/// <summary>
		/// Static, so the TLS setting is shared by every RestDevice in the process rather than held
		/// per instance.
		/// </summary>
		public static System.Security.Authentication.SslProtocols Protocol = System.Security.Authentication.SslProtocols.Tls12;
		public static System.Net.SecurityProtocolType SecurityType = System.Net.SecurityProtocolType.Tls12;
		public ulong SubscriptionTimeout { get; set; } = 120000;
		/// <summary>
		/// Static read-only values are captured once when the type is first used, so a later host
		/// rename is not picked up until the process restarts.
		/// </summary>
		public static string LocalMachineName { get; } = Environment.MachineName;
		public static string DnsHostName { get; } = System.Net.Dns.GetHostName();
		public ulong ReadRequestTimeout { get; set; } = 30000;
		public ulong WriteRequestTimeout { get; set; } = 30000;
		public ulong BrowseRequestTimeout { get; set; } = 30000;
		public bool AcceptCertificatesByDefault { get; set; } = true;
		public bool LogHttpRequest { get; set; } = true;
		public bool UnsubscribeAfterTimeout { get; set; } = true;
		public bool UseUAPluginCertificate { get; private set; } = true;
		public bool EverythingThroughDatapool { get; set; } = true;
		public bool DynamicEndpoint { get; set; } = false;
		/// <summary>
		/// Default separator text between segments of an item path, for example "Branch-&gt;Item".
		/// </summary>
		public string PathSeparator { get; set; } = "->";
		static string EntireNetwork { get; set; } = "Entire Network";
		public static string ConfigurationFileName { get; private set; } = "RestApiConfiguration.xml";
		#region Http Variables
		/// <summary>
		/// Port numbers used when no explicit port has been configured; HttpPort and HttpsPort
		/// above start at zero.
		/// </summary>
		public static ushort DefaultHttpPort { get; private set; } = 57080; //Default Http Port
		public static ushort DefaultHttpsPort { get; private set; } = 57443; //Default Https Port
		/// <summary>
		/// The two string values here act as named choices for a port setting, as an alternative to
		/// a numeric port.
		/// </summary>
		public struct HttpPortChoices
		{
			public static string Auto { get; set; } = "Auto";
			public static string None { get; set; } = "None";
		}
		#endregion

		static string LogDirectory { get; set; } = "OPC Expert Rest API Server";

		/// <summary>
		/// Returned by the handlers in this file as soon as HandleHttpRequestContext rejects the
		/// request, before any other work is done.
		/// </summary>
		public static string AutheticationFailed = "API Request Rejected: Client Certificate Authentication Failed";
		public static string DatapoolNotConnectedError = "API Server Error: Unable to reach OPC Expert UA Server";
		public static string DatapoolBranchNotFoundError = "API Server Error: Unable to reach Datapool from OPC Expert UA Server";

		#region Private mutable Resources
		Dictionary<string, UAServer> UAServersCollection { get; set; } = new Dictionary<string, UAServer>();
		Dictionary<uint, DeviceSubscription> RestDeviceSubscriptions { get; set; } = new Dictionary<uint, DeviceSubscription>(); //locally configured item subscriptions
		Dictionary<string, IDeviceChild> Children = new Dictionary<string, IDeviceChild>(); //used to accces the provided children
		Dictionary<string, List<IDeviceChild>> ItemPathLookUp { get; set; } = new Dictionary<string, List<IDeviceChild>>();
		#endregion

		public Dictionary<string, bool> CertificateCollection { get; set; } = new Dictionary<string, bool>();

		#region Constructors
		/// <summary>
		/// All state comes from the field and property initializers above; the constructor adds
		/// nothing.
		/// </summary>
		public RestDevice()
		{
		}
		#endregion
		#endregion

		#region Methods
		#region IDevice Methods
		#region Device Interface Methods (IDevice)
		/// <summary>
		/// Writes values to OPC items that are resolved either by identifier or by path. It groups
		/// them by their owning server, writes each group as one batch, reads the items back, and
		/// returns one JItemVQT per written item, carrying its status and any error detail.
		/// </summary>
		public object WriteRequest(HttpRequestContext context, List<Dictionary<string, object>> items, string computer, string server, string separator)
		{
			string path; //Incoming Request Path Value (string)
			string id; //Incoming Request Item Identifier (string)
			string reject;

			// Authentication is checked before the datapool, so an unauthenticated caller never
			// learns whether the UA server is reachable.
			if (!HandleHttpRequestContext(context, out reject))
			{
				return AutheticationFailed;
			}
			else
			{
				try
				{
					//each item dictionary can either have a path or the itemid defined
					if (!DatapoolCheck(out var outerr))
					{
						return outerr;
					}

					List<Resources.ItemContainer> item_dicts_to_write = new List<Resources.ItemContainer>(); //this is the JToken converted to an ItemContainer that has all the fields contained within
					foreach (var item in items)
					{
						// "ID" takes precedence: a dictionary that has a string "ID" is never
						// looked up by "Path", even if it carries one. Items whose lookup fails
						// are skipped silently and get no entry in the response.
						if (item.TryGetValue("ID", out var path_object) && (id = path_object as string) != null)
						{
							if (GetEItemByIdentifier(id, computer, server, separator, out var expert_item))
							{
								// Default quality used when the request has no "Quality" key.
								uint rec_quality = 0xC0;
								// Local time is used as the source timestamp when the client sends
								// none.
								DateTime rec_timestamp = DateTime.Now;
								if (item.TryGetValue("Quality", out var rec_quality_string))
								{
									rec_quality = Convert.ToUInt32(rec_quality_string);
								}

								if (item.TryGetValue("SourceTimestamp", out var rec_timestamp_string))
								{
									rec_timestamp = (DateTime)item["SourceTimestamp"];
								}

								// The incoming value is converted to the item's declared data type
								// before it is packed into the container sent to the server.
								object rec_value = Interfaces.ConvertValueToType(expert_item.Properties.DataType, item["Value"]);

								Resources.ItemContainer ic = new Resources.ItemContainer(expert_item, rec_value, rec_quality, rec_timestamp);
								item_dicts_to_write.Add(ic);
							}
						}
						else if (item.TryGetValue("Path", out var path_object_again) && (path = path_object_again as string) != null)
						{
							// This reassigns the method parameter itself, so the override also
							// applies to every later item in the same request that has no
							// "Separator" key of its own, including items looked up by ID.
							if (item.TryGetValue("Separator", out var path_seperator))
							{
								separator = path_seperator.ToString();
							}
							if (GetEItemByPath(computer, path, separator, out var expert_item))
							{
								uint rec_quality = 0xC0;
								DateTime rec_timestamp = DateTime.Now;
								if (item.TryGetValue("Quality", out var rec_quality_string))
								{
									rec_quality = Convert.ToUInt32(rec_quality_string);
								}

								if (item.TryGetValue("SourceTimestamp", out var rec_timestamp_string))
								{
									rec_timestamp = (DateTime)item["SourceTimestamp"];
								}

								object rec_value = Interfaces.ConvertValueToType(expert_item.Properties.DataType, item["Value"]);

								Resources.ItemContainer ic = new Resources.ItemContainer(expert_item, rec_value, rec_quality, rec_timestamp);
								item_dicts_to_write.Add(ic);
							}
						}
					}

					List<JItemVQT> return_list = new List<JItemVQT>();
					// Items are grouped by their server so each server receives one WriteItems
					// call, not one call per item.
					foreach (var group in item_dicts_to_write.GroupBy(i => i.Item.Server))
					{
						//iterate over each server, the list of items to write batched and write all of them
						if (!group.Key.Connected)
						{
							// A disconnected server is connected on demand here, so the first
							// write to an idle server also pays the connection cost.
							group.Key.Connect();
						}

						List<Resources.ItemContainer> containers = group.ToList();
						List<EItem> item_write_results = group.Key.WriteItems(containers).Select(i => i.Item).ToList();
						// The items are read back after writing, so each JItemVQT built below is
						// created from the item after that read. The return value of ReadItems is
						// not used.
						group.Key.ReadItems(item_write_results);

						foreach (var c in containers)
						{
							// The status reported to the client comes from the container passed to
							// WriteItems, not from the read that follows.
							JItemVQT jvqt = new JItemVQT(c.Item) { StatusCode = (uint)c.StatusCode };
							if (StatusCode.IsBad(c.StatusCode))
							{
								//create a new return string object to send back all of the error codes of the transactions
								ResourceInfo resource_info = null;
								if (c.Item.ResourceInfo.Count > 0)
								{
									// Dequeue consumes the entry, so the same error detail is not
									// reported again on a later request. The item's own queue is
									// preferred over the server's queue.
									resource_info = c.Item.ResourceInfo.Dequeue();
								}
								else if (c.Item.Server.ResourceInfo.Count > 0)
								{
									resource_info = c.Item.Server.ResourceInfo.Dequeue();
								}

								// If both queues are empty, resource_info stays null here and no
								// error detail is attached.
								if (resource_info != null)
								{
									jvqt.ErrorCode = resource_info.ErrorCode;
									jvqt.ErrorMessage = resource_info.Description;
								}
							}

							return_list.Add(jvqt);
						}
					}
					return return_list;
				}
				catch (Exception err)
				{
					if (APIDebugMode)
					{
						return err;
					}
					else
					{
						// Without debug mode the client gets a fixed message, and this catch does
						// not write to the log.
						return string.Format("An error occured while writting");
					}
				}
			}
		}
		public object SqlRequestRead(HttpRequestContext context, string query)
		{
			var res = new List<List<string>>();

			try
			{
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
			}

			return res;
		}
		/// <summary>
		/// After a successful authentication check, the query text is returned to the caller
		/// exactly as it was received.
		/// </summary>
		public object SqlRequest(HttpRequestContext context, string query)
		{
			try
			{
				if (!HandleHttpRequestContext(context, out var reject))
				{
					return AutheticationFailed;
				}
				else
				{
					return query;
				}
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
			}
			return null;
		}

		#region File Services Requests
		/// <summary>
		/// An empty or null path lists the top level of HmiFilesDirectory. A path with an extension
		/// returns that single entry. Any other path lists the direct children of that subfolder
		/// only, not its descendants.
		/// </summary>
		public object FileBrowseRequest(HttpRequestContext context, string path)
		{
			//validate user is connected to server
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if (!Directory.Exists(HmiFilesDirectory))
			{
				// Directory.Exists is false for an empty setting, so this branch is what separates
				// "not configured" from "configured but not created yet".
				if (string.IsNullOrEmpty(HmiFilesDirectory))
				{
					return "HMI directory path does not exist";
				}
				else
				{
					// A configured but missing directory is created, and the request then goes on
					// as normal against the new, empty folder.
					Directory.CreateDirectory(HmiFilesDirectory);
				}
				
			}

			var output = new List<JFileSystemInformation>();
			try
			{
				path = path ?? string.Empty;
				// The path is resolved before any filesystem access. A path that escapes the
				// folder, for example "..\\x", throws inside the try block and reaches the caller
				// as an error message.
				var file_path = ResolvePathWithin(HmiFilesDirectory, path);
				// The decision uses the raw request path, not the resolved one. "pages\\v1.2" has
				// the extension ".2", so it is treated as a file even if it is really a folder.
				if (Path.GetExtension(path) != string.Empty)
				{
					var file = new FileInfo(file_path);
					var j = new JFileSystemInformation(file);
					// Every returned entry is given the base directory plus a trailing backslash,
					// so the same prefix is used for the single-file case and the listing case.
					j.TrimSubPath(HmiFilesDirectory + "\\");
					output.Add(j);
				}
				else
				{
					var directory = new DirectoryInfo(file_path);
					foreach (var f in directory.GetFileSystemInfos())
					{
						var j = new JFileSystemInformation(f);
						j.TrimSubPath(HmiFilesDirectory + "\\");
						output.Add(j);
					}
				}
			}
			catch(Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
			return output;
		}
		/// <summary>
		/// Succeeds with true whether or not the file existed. A name that refers to a folder is
		/// not deleted, because File.Exists is false for directories.
		/// </summary>
		public object FileDeleteRequest(HttpRequestContext context, string name)
		{
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if (!Directory.Exists(HmiFilesDirectory))
			{
				if (string.IsNullOrEmpty(HmiFilesDirectory))
				{
					return "HMI directory path does not exist";
				}
				else
				{
					Directory.CreateDirectory(HmiFilesDirectory);
				}
				
			}

			try
			{
				var file_path = ResolvePathWithin(HmiFilesDirectory, name);
				if (File.Exists(file_path))
				{
					File.Delete(file_path);
				}
				return true;
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
		}
		/// <summary>
		/// Returns the whole file as text. On failure, for example a missing file, the exception's
		/// message is returned in the same position as the content.
		/// </summary>
		public object FileReadRequest(HttpRequestContext context, string name)
		{
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if (!Directory.Exists(HmiFilesDirectory))
			{
				if(string.IsNullOrEmpty(HmiFilesDirectory))
				{
					return "HMI directory path does not exist";
				}
				else
				{
					Directory.CreateDirectory(HmiFilesDirectory);
				}
			}

			try
			{
				var file_path = ResolvePathWithin(HmiFilesDirectory, name);
				var read = File.ReadAllText(file_path);
				return read;
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
		}

		/// <summary>
		/// Saves content under HmiFilesDirectory. The reply echoes the name as the client sent it,
		/// not the resolved full path.
		/// </summary>
		public object FileSaveRequest(HttpRequestContext context, string name, object content)
		{
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if (!Directory.Exists(HmiFilesDirectory))
			{
				if (string.IsNullOrEmpty(HmiFilesDirectory))
				{
					return "HMI directory path does not exist";
				}
				else
				{
					Directory.CreateDirectory(HmiFilesDirectory);
				}

			}

			try
			{
				var file_path = ResolvePathWithin(HmiFilesDirectory, name);
				// Creates any missing subfolders of the target, so a name such as
				// "screens\\main.json" works even when "screens" does not exist yet.
				Directory.CreateDirectory(Path.GetDirectoryName(file_path));

				// Byte arrays are written unchanged. Every other type is stored as the text
				// returned by its ToString, so JSON tokens are saved in their serialized form. A
				// null content throws and is reported through the catch.
				if (content is byte[] decomp_pic_bytes)
				{
					File.WriteAllBytes(file_path, decomp_pic_bytes);
				}
				else if (content is JObject || content is JArray)
				{
					File.WriteAllText(file_path, content.ToString());
				}
				else
				{
					File.WriteAllText(file_path, content.ToString());
				}

				return new Dictionary<string, string> { { "FileName", name } };
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
		}
		/// <summary>
		/// Works like FileBrowseRequest, but against HmiDraftsDirectory: a path with an extension
		/// yields one entry, otherwise the direct children of that folder are listed.
		/// </summary>
		public object DraftBrowseRequest(HttpRequestContext context, string path)
		{
			//validate user is connected to server
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if (!Directory.Exists(HmiDraftsDirectory))
			{
				if (string.IsNullOrEmpty(HmiDraftsDirectory))
				{
					return "HMI directory path does not exist";
				}
				else
				{
					Directory.CreateDirectory(HmiDraftsDirectory);
				}

			}

			var output = new List<JFileSystemInformation>();
			try
			{
				path = path ?? string.Empty;

				var file_path = ResolvePathWithin(HmiDraftsDirectory, path);
				if (Path.GetExtension(path) != string.Empty)
				{
					var file = new FileInfo(file_path);
					var j = new JFileSystemInformation(file);
					j.TrimSubPath(HmiDraftsDirectory + "\\");
					output.Add(j);
				}
				else
				{
					var directory = new DirectoryInfo(file_path);
					foreach (var f in directory.GetFileSystemInfos())
					{
						var j = new JFileSystemInformation(f);
						j.TrimSubPath(HmiDraftsDirectory + "\\");
						output.Add(j);
					}
				}
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
			return output;
		}
		/// <summary>
		/// Only byte arrays and JObject contents are written to disk. The FileName reply is
		/// returned either way, and a JArray or a string is not saved by this method.
		/// </summary>
		public object DraftSaveRequest(HttpRequestContext context, string name, object content)
		{
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if (!Directory.Exists(HmiDraftsDirectory))
			{
				if (string.IsNullOrEmpty(HmiDraftsDirectory))
				{
					return "HMI directory path does not exist";
				}
				else
				{
					Directory.CreateDirectory(HmiDraftsDirectory);
				}
				

			}

			try
			{
				// As with saving files, the draft name is confined to HmiDraftsDirectory, and any
				// missing parent folders are created before writing.
				var draft_path = ResolvePathWithin(HmiDraftsDirectory, name);
				Directory.CreateDirectory(Path.GetDirectoryName(draft_path));

				if (content is byte[] decomp_pic_bytes)
				{
					File.WriteAllBytes(draft_path, decomp_pic_bytes);
				}
				else if (content is JObject)
				{
					File.WriteAllText(draft_path, content.ToString());
				}

				return new Dictionary<string, string> { { "FileName", name } };
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
		}
		/// <summary>
		/// Returns true even when no draft with that name exists, which makes repeated deletes
		/// succeed.
		/// </summary>
		public object DraftDeleteRequest(HttpRequestContext context, string name)
		{
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if (!Directory.Exists(HmiDraftsDirectory))
			{
				if (string.IsNullOrEmpty(HmiDraftsDirectory))
				{
					return "HMI directory path does not exist";
				}
				else
				{
					Directory.CreateDirectory(HmiDraftsDirectory);
				}

				
			}

			try
			{
				var draft_path = ResolvePathWithin(HmiDraftsDirectory, name);
				if (File.Exists(draft_path))
				{
					File.Delete(draft_path);
				}
				return true;
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
		}
		/// <summary>
		/// Reads the draft as text. A failure is reported by returning the exception message, or
		/// the exception itself in debug mode.
		/// </summary>
		public object DraftReadRequest(HttpRequestContext context, string name)
		{
			if (!HandleHttpRequestContext(context, out var reject))
			{
				return AutheticationFailed;
			}
			else if(!Directory.Exists(HmiDraftsDirectory))
			{
				if (string.IsNullOrEmpty(HmiDraftsDirectory))
				{
					return "HMI directory path does not exist";
				}
				else
				{
					Directory.CreateDirectory(HmiDraftsDirectory);
				}
			}

			try
			{
				var draft_path = ResolvePathWithin(HmiDraftsDirectory, name);
				var read = File.ReadAllText(draft_path);
				return read;
			}
			catch (Exception err)
			{
				Utilities.WriteLog(err);
				if (APIDebugMode) return err;
				else return err.Message;
			}
		}

		/// <summary>
		/// Turns a client-supplied relative path into a full path. It throws
		/// UnauthorizedAccessException unless the result is the base directory itself or lies
		/// inside it. Example: with base C:\\hmi, "pages\\a.json" resolves to
		/// C:\\hmi\\pages\\a.json, while "..\\b.txt" resolves to C:\\b.txt and throws.
		/// </summary>
		private static string ResolvePathWithin(string baseDirectory, string relativePath)
		{
			// Trailing separators are removed so that "C:\\hmi\\" and "C:\\hmi" compare equal
			// below.
			var root = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			// A null relative path becomes the base itself. If the relative path is absolute,
			// Path.Combine returns it unchanged, and the containment check below then rejects it
			// unless it points inside the base.
			var full = Path.GetFullPath(Path.Combine(baseDirectory, relativePath ?? string.Empty));
			// Requiring root plus a separator stops a sibling such as C:\\hmi2 from passing as if
			// it were inside C:\\hmi. Case is ignored, as it is for Windows paths.
			if (!full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Equals(root, StringComparison.OrdinalIgnoreCase)
				&& !full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
			{
				throw new UnauthorizedAccessException("The requested path is outside the configured directory");
			}
			return full;
		}
		#endregion
		#endregion
		#endregion
		#endregion

	}
}
