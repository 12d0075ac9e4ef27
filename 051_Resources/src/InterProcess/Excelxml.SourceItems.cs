/*
 * Reads item-map CSV files and builds the network model from their rows: computers, servers,
 * branches, source and destination items and calculated virtual items. LoadBridgeCsvFile parses a
 * file with CsvHelper, hands the records and raw text to CheckForCSVErrors and returns the
 * surviving bridge records. The CreateSourceItem and CreateVirtualItem overloads resolve each row
 * to a computer, a server and a location. They reuse anything already recorded in the shared
 * foundresources dictionary and in the LocationParents cache, so rows naming the same computer,
 * server or branch share one object. AppendCalculationsToFile goes the other way, writing
 * calculations out with their aliases replaced by unique item IDs.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using Debugging;
using Opc.Ua.Server;
using Resources.Extensions;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Resources.InterProcess
{
    public partial class Excelxml
    {

        /// <summary>
        /// Returns an empty list without errors when the file does not exist. A parse failure is
        /// logged, added to errorMessages and shown in a dialog, after which processing continues
        /// with the records read before the failure. Throws MissingFieldException when validation
        /// leaves no bridge items.
        /// </summary>
        private static List<CsvBridgeFile> LoadBridgeCsvFile(string filename, out List<ResourceInfo> errorMessages, out List<ResourceInfo> warningMessages)
        {
            errorMessages = new List<ResourceInfo>();
            warningMessages = new List<ResourceInfo>();
            List<CsvBridgeFile> CSVReturn = new List<CsvBridgeFile>();
			List<string> headerFields = new List<string>();
			List<string> rows = new List<string>();
			Excelxml csvParser = new Excelxml();
			string delimiter = ",";
			string fname = Path.GetFileName(filename);

			if (File.Exists(filename) == false) return CSVReturn;
			try
			{
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(fs, Encoding.UTF8, true))
                {
                    // Peek makes the reader inspect the byte order mark, so CurrentEncoding
                    // reflects the detected encoding rather than the UTF-8 default.
                    reader.Peek(); // Force encoding detection
					Encoding detectedEncoding = reader.CurrentEncoding;

					// The same delimiter configures CsvHelper below and is passed on to
					// CheckForCSVErrors together with the raw rows.
					delimiter = DetectDelimiter(reader);

					// Headers are lowercased and stripped of quotes before matching, so column
					// names match regardless of case. MissingFieldFound set to null lets a row
					// that lacks a mapped column load with that property unset instead of
					// throwing. NoEscape mode ignores quoting, so a field value cannot itself
					// contain the delimiter.
					var Configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
						PrepareHeaderForMatch = argas => argas.Header.ToLower().Trim('"'),
						Delimiter = delimiter,
						TrimOptions = TrimOptions.InsideQuotes,
						NewLine = Environment.NewLine,
                        MissingFieldFound = null, // ← This disables CsvHelperException,
						HasHeaderRecord = true, // ← Ensures header is not treated as a record
						Mode = CsvMode.NoEscape,

					};
					using (var csv = new CsvReader(reader, Configuration))
					{
						bool firstpass = false;
						while (csv.Read())
						{
							// On the first iteration the raw record is stored once before
							// GetRecord runs. As a result, rows holds one more entry than
							// CSVReturn, and the per-record texts start at index 1.
							if (!firstpass)
							{
								rows.Add(csv.Parser.RawRecord.Trim('\r', '\n', ' '));
								firstpass = true;
							}
						
							CSVReturn.Add(csv.GetRecord<CsvBridgeFile>());
							rows.Add(csv.Parser.RawRecord.Trim('\r', '\n', ' '));
						}
						// HeaderRecord is read only after the loop, so if the catch below runs
						// first, headerFields stays empty.
						headerFields = csv.HeaderRecord.ToList();
					}
				}
			}
			catch (Exception ex)
			{
                LogTrace.WriteError(ex.ToString());
				errorMessages.Add(new ResourceInfo() { MessageLevel = ResourceInfo.Level.Error, Description = ex.Message });
				CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("An error ocurred loading the item map file: " + Environment.NewLine + Environment.NewLine + ex.Message);
			}

			//Translating fields from normal Csv file to Bridge Csv file
			foreach (string str in headerFields)
			{
				// Renames the first "source item type" header, in any letter case, to "Source
				// Server Type" before GetColumns sees it. The break ends the loop right after the
				// list is changed, before the enumerator advances again.
				if (str.ToLower() == "source item type") { headerFields[headerFields.IndexOf(str)] = "Source Server Type"; break; }
			}
			List<ExcelColumns.Column> cols = GetColumns(headerFields);
			// Records make a round trip. Bridge records become CsvFile records, and
			// CheckForCSVErrors checks them against the columns and raw rows while filling the
			// error and warning lists. The remaining records are then converted back to bridge
			// records.
			List<CsvBridgeFile> CSVtoCSVReturn = CsvFile.toCsvBridgeFiles(CheckForCSVErrors(cols, CsvBridgeFile.toCsvFiles(CSVReturn), rows, delimiter, fname, ref errorMessages, ref warningMessages));

			if (CSVtoCSVReturn.Count <= 0)
			{
				throw new System.MissingFieldException("Problem: OPC Expert could not parse CSV file \"" + fname + "\" due to \"" + fname + "\" not having any valid bridge items" + Environment.NewLine + Environment.NewLine + "Suggested Action: Make sure the CSV file has at least one properly formatted bridge item");
			}


			// When errors were found and the file is named tempcsvfile.csv in any case, the
			// surviving items are exported to the base name plus "_Clean.csv". For example,
			// "C:\data\TempCsvFile.csv" gives "TempCsvFile_Clean.csv", with no directory part.
			if (errorMessages.Count > 0)
			{
				if (Path.GetFileName(filename).ToLower() == "tempcsvfile.csv")
				{
                    LogTrace.WriteInfo("Atempting to save CSV file with all non-failed items");
					ExportToCSVBridge(CSVtoCSVReturn, Path.GetFileNameWithoutExtension(filename) + "_Clean.csv");
				}
			}

			return CSVtoCSVReturn;
		}

        /// <summary>
        /// Writes only the calculation name and expression columns for each calculation, after each
        /// alias in its expression has been rewritten to the unique item ID of the input or
        /// destination item with that alias. Returns at once for an empty list.
        /// </summary>
        public static void AppendCalculationsToFile(List<ExcelColumns.Column> chosenFields, List<EVirtualItem> calculations, string filename)
        {
			if (calculations.Count == 0) return;

			Dictionary<string, EItem> itemsNeeded = new Dictionary<string, EItem>();
			Dictionary<string, string> itemIDMap = new Dictionary<string, string>();
			List<EVirtualItem> altered = new List<EVirtualItem>();
			
			// Builds an alias-to-unique-ID map over every calculation's input items and
			// destination item; when two items share an alias, the later one overwrites the
			// earlier entry. The expressions are rewritten on the objects ShallowCopy returns,
			// collected in altered.
			foreach (var calc in calculations)
			{
				
				foreach (var item in calc.InputItems.OfType<EItem>())
				{
					itemsNeeded[item.Alias] = item;
					itemIDMap[item.Alias] = EVirtualItem.CreateUniqueItemID(item);
				}
				if (calc.DestinationItem != null)
				{
					itemsNeeded[calc.DestinationItem.Alias] = calc.DestinationItem;
					itemIDMap[calc.DestinationItem.Alias] = EVirtualItem.CreateUniqueItemID(calc.DestinationItem);
				}
				altered.Add(calc.ShallowCopy() as EVirtualItem);
				
			}

			foreach(var calcP in altered)
			{
				// ReturnAliasesFromExpression supplies the aliases to replace; a calculation whose
				// expression yields none keeps it unchanged.
				List<string> ResultAliases = EVirtualItem.ReturnAliasesFromExpression(calcP.OriginalExpression);
				if (ResultAliases.Count == 0) continue;
				// Longer aliases come first in the pattern and the expression is scanned once, so an
				// alias inside a longer alias or inside replaced text is not replaced again.
				string aliasPattern = string.Join("|", ResultAliases.OrderByDescending(a => a.Length).Select(Regex.Escape));
				// Every matched alias must be a key of itemIDMap, or the replacement callback
				// throws KeyNotFoundException.
				calcP.OriginalExpression = Regex.Replace(calcP.OriginalExpression, aliasPattern, m => itemIDMap[m.Value]);
			}

			List<ExcelColumns.Column> chosenfields = new List<ExcelColumns.Column>();
			chosenfields.Add(ExcelColumns.Column.CalculationName);
			chosenfields.Add(ExcelColumns.Column.Expression);
			ExportToCSVBridge(chosenfields, altered.Cast<EItem>().ToList(), filename,false);
		}

        #region Device Availability and EBV CSV Creation
        /// <summary>
        /// Joins the column values with "-" in the order the dictionary enumerates them. For
        /// example, values "PLC1", "Srv" and "Tag" give "PLC1-Srv-Tag"; column names are not
        /// included.
        /// </summary>
        private static string CombineFields(Dictionary<ExcelColumns.Column, string> itemColumns)
		{
			List<string> inputs = itemColumns.Values.ToList();
			return String.Join("-", inputs.ToArray());
		}

		/// <summary>
		/// Builds one calculated item on the first EVirtualServer of localcomputer from a bridge
		/// record. The local computer must have such a server, since a null vserver makes the
		/// BrowsePath access throw. Input and destination items are resolved through
		/// inputfoundresources, while the virtual server and the new item are recorded in
		/// foundresources. Each server that feeds the item is added to the virtual server's Servers
		/// list once.
		/// </summary>
		private static EItem CreateVirtualItem(CsvBridgeFile bridgeitem, ref Dictionary<string, Resource> foundresources, ref Dictionary<string, Resource> inputfoundresources, string sName, ENetwork entirenetwork, EComputer localcomputer)
		{
			EVirtualServer vserver = null;

			vserver = localcomputer.Servers.FirstOrDefault(s => s is EVirtualServer) as EVirtualServer;

			if (!foundresources.ContainsKey(vserver.BrowsePath))
			{
				foundresources.Add(vserver.BrowsePath, vserver);
			}

			List<Resource> inputItems = new List<Resource>();
						
			// With no source item ID but an expression, the inputs come from the unique item IDs
			// inside the expression, each split into computer, ProgID and item ID and resolved
			// like a normal item row. Otherwise the record's single source item is the only input.
			// IDs that cannot be resolved are left out of the inputs.
			if (string.IsNullOrWhiteSpace(bridgeitem.SourceItemID) && !string.IsNullOrEmpty(bridgeitem.Expression))
			{
				List<string> requir = EVirtualItem.ReturnItemIDsFromExpression(bridgeitem.Expression);
				foreach(string item in requir)
				{
					List<string> parsed = EVirtualItem.SplitUniqueItemID(item);
					ExcelItemSetup newreq = new ExcelItemSetup();
					newreq.ItemColumns.Add(ExcelColumns.Column.SourceComputer, parsed[0]);
					newreq.ItemColumns.Add(ExcelColumns.Column.SourceProgID, parsed[1]);
					newreq.ItemColumns.Add(ExcelColumns.Column.SourceItemID, parsed[2]);
					EItem inputitem = CreateItem(newreq, ref inputfoundresources, entirenetwork);
					if (inputitem == null)
					{

					}
					else
					{
						if (!vserver.Servers.Contains(inputitem.Server))
						{
							vserver.Servers.Add(inputitem.Server);
						}
						inputItems.Add(inputitem);
					}
				}
			}
			else
			{
				EItem inputitem = CreateSourceItem(bridgeitem, ref inputfoundresources, entirenetwork);
				if (inputitem != null)
				{
					if (!vserver.Servers.Contains(inputitem.Server))
					{
						vserver.Servers.Add(inputitem.Server);
					}
					inputItems.Add(inputitem);
				}
			}


			
			// The destination item is optional; a null result leaves the calculation with no
			// destination.
			EItem requiredItem = CreateDestinationItem(bridgeitem, ref inputfoundresources, entirenetwork);

			if (requiredItem != null)
			{
				if (!vserver.Servers.Contains(requiredItem.Server))
				{
					vserver.Servers.Add(requiredItem.Server);
				}
			}

			Type settableValueType = null;
			// A bare type name gets the System. prefix, so "Int32" becomes "System.Int32", while
			// names already containing "System." are used as given. Type.GetType returns null for
			// a name it cannot resolve, leaving the value type unset.
			if (!string.IsNullOrWhiteSpace(bridgeitem.DestinationDataType))
			{
				string typebridge = bridgeitem.DestinationDataType;
				if (!typebridge.Contains("System."))
					typebridge = "System." + typebridge;

				settableValueType = Type.GetType(typebridge);
			}
			string itemname = sName;

			EVirtualItem newitem = new EVirtualItem(
				vserver,
				inputItems,
				itemname,
				settableValueType,
				bridgeitem.Expression,
				null,
				requiredItem);

			// Only "true", in any letter case, enables the item on add; a missing or other value
			// disables it.
			newitem.EnableOnAdd = bridgeitem.EnableOnAdd?.ToLower() == "true";

			// int.Parse throws on a non-numeric rate. Rates below 100 are replaced by 1000, so 50
			// becomes 1000 while 100 and 250 are kept.
			if(!string.IsNullOrWhiteSpace(bridgeitem.UpdateRate))
			{
				newitem.Properties.UpdateRate = int.Parse(bridgeitem.UpdateRate);
				if (newitem.Properties.UpdateRate < 100) newitem.Properties.UpdateRate = 1000;
			}

			vserver.Items.Add(newitem.GetItemIdentifier(), newitem);
			// foundresources.Add throws ArgumentException if an entry with the new item's
			// BrowsePath already exists.
			foundresources.Add(newitem.BrowsePath, newitem);
			return newitem;
		}

		/// <summary>
		/// Works like the bridge-record overload but reads its values from column dictionaries. The
		/// first entry of set supplies the expression, destination, type, enable flag and update
		/// rate, and First throws on an empty list. The expression path is taken only when that
		/// first entry has no SourceItemID column at all. Otherwise every entry in set, including
		/// the first, is resolved as an input item.
		/// </summary>
		private static EItem CreateVirtualItem(List<ExcelItemSetup> set, ref Dictionary<string, Resource> foundresources, ref Dictionary<string, Resource> inputfoundresources, string sName, ENetwork entirenetwork, EComputer localcomputer)
		{
			EVirtualServer vserver = null;

			vserver = localcomputer.Servers.FirstOrDefault(s => s is EVirtualServer) as EVirtualServer;

			if (!foundresources.ContainsKey(vserver.BrowsePath))
			{
				foundresources.Add(vserver.BrowsePath, vserver);
			}

			List<Resource> inputItems = new List<Resource>();
			ExcelItemSetup requiredset = set.First();
			requiredset.ItemColumns.TryGetValue(ExcelColumns.Column.Expression, out string Expression);
			
			if (!requiredset.ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemID) && !string.IsNullOrEmpty(Expression))
            {
				List<string> requir = EVirtualItem.ReturnItemIDsFromExpression(Expression);
				foreach (string item in requir)
				{
					List<string> parsed = EVirtualItem.SplitUniqueItemID(item);
					ExcelItemSetup newreq = new ExcelItemSetup();
					newreq.ItemColumns.Add(ExcelColumns.Column.SourceComputer, parsed[0]);
					newreq.ItemColumns.Add(ExcelColumns.Column.SourceProgID, parsed[1]);
					newreq.ItemColumns.Add(ExcelColumns.Column.SourceItemID, parsed[2]);
					EItem inputitem = CreateItem(newreq, ref inputfoundresources, entirenetwork);
					if (inputitem == null)
					{

					}
					else
					{
						if (!vserver.Servers.Contains(inputitem.Server))
						{
							vserver.Servers.Add(inputitem.Server);
						}
						inputItems.Add(inputitem);
					}
				}
			}
			else
            {
				foreach (ExcelItemSetup itemfields in set)
				{
					EItem inputitem = CreateItem(itemfields, ref inputfoundresources, entirenetwork);
					if (inputitem == null)
					{

					}
					else
					{
						if (!vserver.Servers.Contains(inputitem.Server))
						{
							vserver.Servers.Add(inputitem.Server);
						}
						inputItems.Add(inputitem);
					}
				}
			}
			
			EItem requiredItem = CreateDestinationItem(requiredset, ref inputfoundresources, entirenetwork);

			if (requiredItem != null)
			{
				if (!vserver.Servers.Contains(requiredItem.Server))
				{
					vserver.Servers.Add(requiredItem.Server);
				}
			}

			// Unlike the bridge overload, a missing EnableOnAdd column enables the item; a present
			// value enables it only when it is "true" in any case.
			requiredset.ItemColumns.TryGetValue(ExcelColumns.Column.EnableOnAdd, out string enableonadd);

			System.Type settableValueType = null;
			// The value type comes from the DestinationServerType column, prefixed with "System."
			// when needed as in the other overload.
			if (requiredset.ItemColumns.ContainsKey(ExcelColumns.Column.DestinationServerType))
			{
				string bridge = requiredset.ItemColumns[ExcelColumns.Column.DestinationServerType];
				if (!bridge.Contains("System."))
					bridge = "System." + bridge;

				settableValueType = Type.GetType(bridge);
			}
			string itemname =sName;

			EVirtualItem newitem = new EVirtualItem(
				vserver,
				inputItems,
				itemname,
				settableValueType,
				Expression,
				null,
				requiredItem);

			if (enableonadd == null) newitem.EnableOnAdd = true;
			else newitem.EnableOnAdd = enableonadd.ToLower() == "true";

			if (requiredset.ItemColumns.ContainsKey(ExcelColumns.Column.UpdateRate))
			{
				newitem.Properties.UpdateRate = int.Parse(requiredset.ItemColumns[ExcelColumns.Column.UpdateRate]);
				if (newitem.Properties.UpdateRate < 100) newitem.Properties.UpdateRate = 1000;
			}
			vserver.Items.Add(newitem.GetItemIdentifier(), newitem);
			foundresources.Add(newitem.BrowsePath, newitem);
			return newitem;
		
		}

		#endregion

		#region  Create Source and Destination Items
		/// <summary>
		/// Resolves a bridge record to a source item, creating and registering the computer, server
		/// and branches it needs when they are not already in foundresources. Returns null when the
		/// record has no source item ID or no server can be created. Fills in SourceItemType,
		/// SourceItemLocation and SourceItemName on the record itself when they are blank.
		/// </summary>
		private static EItem CreateSourceItem(CsvBridgeFile bridgeitem, ref Dictionary<string, Resource> foundresources, ENetwork entirenework)
		{
			string computer = "";
			string progid = "";
			

			if (string.IsNullOrWhiteSpace(bridgeitem.SourceItemID))
				return null;
			// A ProgID such as "broker:1883" with no item type marks the item as an MQTT item.
			if (string.IsNullOrWhiteSpace(bridgeitem.SourceItemType) && !string.IsNullOrWhiteSpace(bridgeitem.SourceProgID) && bridgeitem.SourceProgID.Contains(":"))
			{
				string[] mqttSplit = bridgeitem.SourceProgID.Split(':');
				if (mqttSplit.Count() == 2 && mqttSplit[1].Equals("1883") || mqttSplit[1].Equals("8883"))
				{
					bridgeitem.SourceItemType = typeof(MqttItem).FullName;
				}
			}
			if (!string.IsNullOrWhiteSpace(bridgeitem.SourceItemType) && bridgeitem.SourceItemType.ToLower() == typeof(MqttItem).FullName.ToLower() && !string.IsNullOrWhiteSpace(bridgeitem.SourceProgID))
			{
				computer = bridgeitem.SourceProgID.Split(':').FirstOrDefault();
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(bridgeitem.SourceProgID) && Uri.TryCreate(bridgeitem.SourceProgID, UriKind.RelativeOrAbsolute, out Uri urifromprogid) && urifromprogid.IsAbsoluteUri)
				{
					computer = urifromprogid.Host;
				}
				else if (!string.IsNullOrWhiteSpace(bridgeitem.SourceComputer))
				{
					computer = bridgeitem.SourceComputer;
				}
				else
				{
					computer = "localhost";
				}
			}
			if (computer.ToLower() == "localhost")
			{
				computer = Environment.MachineName;
			}

			if (!string.IsNullOrWhiteSpace(bridgeitem.SourceProgID)) progid = bridgeitem.SourceProgID;

			// A server identifier overrides both the ProgID and the computer. If UriBuilder cannot
			// parse it, the computer falls back to "localhost". Because this happens after the
			// machine-name substitution, the computer keeps the literal name localhost.
			if (!string.IsNullOrWhiteSpace(bridgeitem.SourceServerIdentifier))
			{
				progid = GetProgIDFromUrl(bridgeitem.SourceServerIdentifier);
				
				try
				{
					UriBuilder builder = new UriBuilder(bridgeitem.SourceServerIdentifier);
					string hostname = builder.Host.Split(new char[] { ':' })[0];
					if (!String.IsNullOrEmpty(hostname)) computer = hostname;
				}
				catch (Exception)
				{
					computer = "localhost";
				}
			}

			Resource match;
			// Computers are keyed by their lowercased name, so "PLC1" and "plc1" share one
			// EComputer.
			foundresources.TryGetValue(computer.ToLower(), out match);
			EComputer localcomputer = null;
			if (match != null) localcomputer = (EComputer)match;

			if (localcomputer == null)
			{
				localcomputer = new EComputer(entirenework, computer);
				entirenework.Computers.Add(localcomputer);
				foundresources.Add(computer.ToLower(), localcomputer);
			}

			if (String.IsNullOrEmpty(progid) && !String.IsNullOrEmpty(bridgeitem.SourceAppID))
				progid = GetProgIDFromKnownServers(bridgeitem.SourceAppID, localcomputer);

			Resource match2 = null;
			// The server key is the lowercased computer joined by "->" to the part of the ProgID
			// before any "->". For example, computer "PLC1" and ProgID "Srv->Sub" look up
			// "plc1->srv".
			foundresources.TryGetValue(computer.ToLower() + "->" + progid.Split(new string[] { "->" },StringSplitOptions.None).First().ToLower(), out match2);
			EServer localserver = null;
			if (match2 != null)
				localserver = (EServer)match2;

			if (localserver == null)
			{
				// Virtual servers are not added to the computer's server list here; the new server
				// is registered under its lowercased BrowsePath.
				localserver = CreateServer(localcomputer, bridgeitem, true);
				if (localserver == null)
					return null;
				if (!(localserver is EVirtualServer))
				{
					localcomputer.Servers.Add(localserver);
					if (localcomputer.State != EComputer.ComputerState.ServerArePresent) localcomputer.State = EComputer.ComputerState.ServerArePresent;
				}
				localserver.DiscoverySource = EServer.ServerDiscoveryType.CSVFile;
				foundresources[localserver.BrowsePath.ToLower()] = localserver;
			}

            if (localserver is RestApiServer && string.IsNullOrWhiteSpace(bridgeitem.SourceItemType))
			{
				bridgeitem.SourceItemType = typeof(RestApiItem).FullName;
			}
			Resource searchlocation = localserver;

			// REST API items never use a location, so any given location is cleared.
			if (!String.IsNullOrEmpty(bridgeitem.SourceItemType) && bridgeitem.SourceItemType.ToLower() == typeof(RestApiItem).FullName.ToLower())
				bridgeitem.SourceItemLocation = "";

			if (String.IsNullOrWhiteSpace(bridgeitem.SourceItemLocation))
			{
				if (bridgeitem.SourceItemID.ToLower().Contains("._expertdiagnostics."))

				{
					bridgeitem.SourceItemLocation = "_ExpertDiagnostics";
				}
				else if (!String.IsNullOrWhiteSpace(bridgeitem.SourceItemType))
				{
					if (bridgeitem.SourceItemType.ToLower() == typeof(MqttItem).FullName.ToLower())
					{
						if (!String.IsNullOrWhiteSpace(bridgeitem.SourceItemID))
						{
							bridgeitem.SourceItemLocation = MqttItem.ItemIDToLocation(bridgeitem.SourceItemID);
						}
					}
				}
			}

			// Branch lookups are cached in LocationParents, keyed by computer, server identifier
			// and location joined without separators. On a miss, every branch CheckForBranches
			// returns is registered, and the search starts from the last one. An item ID
			// containing "ns=2;s=" is passed to it as a Matrikon identifier.
			if (!string.IsNullOrWhiteSpace(bridgeitem.SourceItemLocation))
				if (LocationParents.ContainsKey(computer.ToLower() + localserver.GetIdentifier() + bridgeitem.SourceItemLocation))
				{
					searchlocation = LocationParents[computer.ToLower() + localserver.GetIdentifier() + bridgeitem.SourceItemLocation];

				}
				else
				{
					bool isMatrikonIdentifier = bridgeitem.SourceItemID.Contains("ns=2;s=");
					List<EBranch> branches = CheckForBranches(localserver, bridgeitem.SourceItemLocation, isMatrikonIdentifier);
					foreach (EBranch branch in branches)
					{
						if (!foundresources.ContainsKey(branch.BrowsePath))
							foundresources.Add(branch.BrowsePath, branch);
						searchlocation = branch;
					}
					LocationParents[computer.ToLower() + localserver.GetIdentifier() + bridgeitem.SourceItemLocation] = searchlocation;
				}
			// A missing item name is derived from the item ID with RestApiItem.GetItemSourceName,
			// whatever the item type.
			if (String.IsNullOrWhiteSpace(bridgeitem.SourceItemName))
			{
				if (!String.IsNullOrWhiteSpace(bridgeitem.SourceItemID))
				{
					bridgeitem.SourceItemName = RestApiItem.GetItemSourceName(bridgeitem.SourceItemID);
				}
			}
			EItem match3 = CheckForItemBridge(searchlocation, bridgeitem, true);
			match3.Active = true;
			match3.Enabled = true;
			// SubscriptionState "0" makes the item inactive and any other non-blank value makes it
			// active. ServerState "0" disables it; anything else leaves it enabled.
			if (!String.IsNullOrWhiteSpace(bridgeitem.SubscriptionState))
			{
				if (bridgeitem.SubscriptionState == "0")
					match3.Active = false;
				else
					match3.Active = true;
			}
			match3.Enabled = true;
			if (bridgeitem.ServerState == "0")
				match3.Enabled = false;

			// When an item with the same BrowsePath is already registered, that earlier resource
			// is returned, so repeated rows resolve to the first item created.
			if (!foundresources.ContainsKey(match3.BrowsePath))
				foundresources.Add(match3.BrowsePath, match3);
			else
				return foundresources[match3.BrowsePath] as EItem;
			return match3;


		}

		/// <summary>
		/// Performs the same resolution as the bridge overload for a CsvFile record, using
		/// SourceServerType as the item type. It also maps loopback addresses to the local machine
		/// and tries FindEServer on the computer before creating a server. In addition, it defaults
		/// the type to MqttItem for MQTT subscriber servers and applies the configured maximum age.
		/// </summary>
		private static EItem CreateSourceItem(CsvFile csvItem, ref Dictionary<string, Resource> foundresources, ENetwork entirenework)
		{
			string computer = "";
			string progid = "";

			if (string.IsNullOrWhiteSpace(csvItem.SourceItemID))
				return null;


			if (string.IsNullOrWhiteSpace(csvItem.SourceServerType) && !string.IsNullOrWhiteSpace(csvItem.SourceProgID) && csvItem.SourceProgID.Contains(":"))
			{
				string[] mqttSplit = csvItem.SourceProgID.Split(':');
				if (mqttSplit.Count() == 2 && mqttSplit[1].Equals("1883") || mqttSplit[1].Equals("8883"))
				{
					csvItem.SourceServerType = typeof(MqttItem).FullName;
				}
			}
			if (!string.IsNullOrWhiteSpace(csvItem.SourceServerType) && csvItem.SourceServerType.ToLower() == typeof(MqttItem).FullName.ToLower() && !string.IsNullOrWhiteSpace(csvItem.SourceProgID))
			{
				computer = csvItem.SourceProgID.Split(':').FirstOrDefault();
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(csvItem.SourceProgID) && Uri.TryCreate(csvItem.SourceProgID, UriKind.RelativeOrAbsolute, out Uri urifromprogid) && urifromprogid.IsAbsoluteUri)
				{
					computer = urifromprogid.Host;
				}
				else if (!string.IsNullOrWhiteSpace(csvItem.SourceComputer))
				{
					computer = csvItem.SourceComputer;
				}
				else
				{
					computer = "localhost";
				}
			}

			if (!string.IsNullOrWhiteSpace(csvItem.SourceProgID)) progid = csvItem.SourceProgID;

			if (!string.IsNullOrWhiteSpace(csvItem.SourceServerIdentifier))
			{
				progid = GetProgIDFromUrl(csvItem.SourceServerIdentifier);

				try
				{
					UriBuilder builder = new UriBuilder(csvItem.SourceServerIdentifier);
					string hostname = builder.Host.Split(new char[] { ':' })[0];
					if (!String.IsNullOrEmpty(hostname)) computer = hostname;
				}
				catch (Exception)
				{
					computer = "localhost";
				}
			}

			//Loopback IP addresses are treated as the local computer
			if (IPAddress.TryParse(computer, out IPAddress ipfromaddress) && computer.StartsWith("127"))
			{
				computer = "localhost";
			}

			if (computer.ToLower() == "localhost")
			{
				computer = Environment.MachineName;
			}

			Resource match;
			foundresources.TryGetValue(computer.ToLower(), out match);
			EComputer localcomputer = null;
			if (match != null) localcomputer = (EComputer)match;

			if (localcomputer == null)
            {
				localcomputer = new EComputer(entirenework, computer);
				entirenework.Computers.Add(localcomputer);
				foundresources.Add(computer.ToLower(), localcomputer);
			}

			if (String.IsNullOrEmpty(progid) && !String.IsNullOrEmpty(csvItem.SourceAppID))
				progid = GetProgIDFromKnownServers(csvItem.SourceAppID, localcomputer);


			Resource firstMatch = null;
			// A server already registered under the computer-and-ProgID key takes precedence over
			// the one FindEServer finds among the computer's servers by ProgID.
			foundresources.TryGetValue(computer.ToLower() + "->" + progid.Split(new string[] { "->" }, StringSplitOptions.None).First().ToLower(), out firstMatch);
			EServer localserver = FindEServer(localcomputer, null, progid);
			if (firstMatch != null)
				localserver = (EServer)firstMatch;


			if (localserver == null)
			{
				localserver = CreateServer(localcomputer, csvItem, true);
				if (localserver == null)
					return null;
				if (!(localserver is EVirtualServer))
				{
					localcomputer.Servers.Add(localserver);
					if (localcomputer.State != EComputer.ComputerState.ServerArePresent) localcomputer.State = EComputer.ComputerState.ServerArePresent;
				}
				localserver.DiscoverySource = EServer.ServerDiscoveryType.CSVFile;
				// Registers the server only when its lowercased BrowsePath is not yet a key, so a
				// duplicate path does not throw here.
				if (!foundresources.TryGetValue(localserver.BrowsePath.ToLower(), out Resource unknown))
					foundresources.Add(localserver.BrowsePath.ToLower(), localserver);
			}
			Resource searchlocation = localserver;
			if (localserver is RestApiServer && string.IsNullOrWhiteSpace(csvItem.SourceServerType))
			{
				csvItem.SourceServerType = typeof(RestApiItem).FullName;
			}
			if (localserver is MqttServerSubscriber && string.IsNullOrWhiteSpace(csvItem.SourceServerType))
			{
				csvItem.SourceServerType = typeof(MqttItem).FullName;
			}

			if (String.IsNullOrWhiteSpace(csvItem.SourceItemLocation))
			{
				if (csvItem.SourceItemID.ToLower().Contains("._expertdiagnostics."))

				{
					csvItem.SourceItemLocation = "_ExpertDiagnostics";
				}
				else if (!String.IsNullOrWhiteSpace(csvItem.SourceServerType))
				{
					if (csvItem.SourceServerType.ToLower() == typeof(MqttItem).FullName.ToLower())
					{
						if (!String.IsNullOrWhiteSpace(csvItem.SourceItemID))
						{
							csvItem.SourceItemLocation = MqttItem.ItemIDToLocation(csvItem.SourceItemID);
						}
					}
					// For REST API items, a location is first derived from the item ID. The block
					// below clears it again, so REST API items search from the server itself.
					if (csvItem.SourceServerType.ToLower() == typeof(RestApiItem).FullName.ToLower())
					{
						if (!string.IsNullOrWhiteSpace(csvItem.SourceItemID))
						{
							csvItem.SourceItemLocation = RestApiItem.GetSourceItemLocation(csvItem.SourceItemID);
						}
					}
				}
			}
			if (!string.IsNullOrWhiteSpace(csvItem.SourceItemLocation))
			{
                if (!String.IsNullOrWhiteSpace(csvItem.SourceServerType) && csvItem.SourceServerType.ToLower() == typeof(RestApiItem).FullName.ToLower())
                    csvItem.SourceItemLocation = "";
                if (!String.IsNullOrWhiteSpace(csvItem.SourceServerType)){
                    // An MQTT location is passed through ItemIDToLocation, including one just
                    // derived from the item ID above.
                    if (csvItem.SourceServerType.ToLower() == typeof(MqttItem).FullName.ToLower())
                    {
                        csvItem.SourceItemLocation = MqttItem.ItemIDToLocation(csvItem.SourceItemLocation);
                    }
				}
				
				if (!string.IsNullOrWhiteSpace(csvItem.SourceItemLocation))
					if (LocationParents.ContainsKey(computer.ToLower() + localserver.GetIdentifier() + csvItem.SourceItemLocation))
					{
						searchlocation = LocationParents[computer.ToLower() + localserver.GetIdentifier() + csvItem.SourceItemLocation];

					}
					else
					{
						bool isMatrikonIdentifier = csvItem.SourceItemID.Contains("ns=2;s=");
						List<EBranch> branches = CheckForBranches(localserver, csvItem.SourceItemLocation, isMatrikonIdentifier);
						foreach (EBranch branch in branches)
						{
							if (!foundresources.ContainsKey(branch.BrowsePath))
								foundresources.Add(branch.BrowsePath, branch);
							searchlocation = branch;
						}
						LocationParents[computer.ToLower() + localserver.GetIdentifier() + csvItem.SourceItemLocation] = searchlocation;
					}
			}
			if (String.IsNullOrWhiteSpace(csvItem.SourceItemName))
			{
				if (!String.IsNullOrWhiteSpace(csvItem.SourceItemID))
				{
					csvItem.SourceItemName = RestApiItem.GetItemSourceName(csvItem.SourceItemID);
				}
			}
			try
			{
				EItem itemMatch = CheckForItem(searchlocation, csvItem, true);

				itemMatch.Active = true;
				itemMatch.Enabled = true;

				// With the maximum-age option on, SourceMaxAge is read as whole minutes, so "5"
				// gives five minutes. A blank or non-numeric value uses the configured MaximumAge
				// instead.
				if (ExpertConfiguration.Options.MaximumAgeToggle)
				{
                    uint parsedMaxAge;
                    if (!String.IsNullOrWhiteSpace(csvItem.SourceMaxAge) && uint.TryParse(csvItem.SourceMaxAge, out parsedMaxAge))
						itemMatch.SetMaxAge(new EItem.MaxAgeSet(true, TimeSpan.FromMinutes(parsedMaxAge)));
					else
						itemMatch.SetMaxAge(new EItem.MaxAgeSet(true, TimeSpan.FromMinutes(ExpertConfiguration.Options.MaximumAge)));
				}
				
				// The key joins the computer's BrowsePath, the server identifier and the item's
				// BrowsePath. Add throws if that key is already present. Like every failure in
				// this block, that error is rethrown as ArgumentNullException with the original
				// message and inner exception.
				foundresources.Add(itemMatch.Server.Computer.BrowsePath + itemMatch.Server.GetIdentifier() + itemMatch.BrowsePath, itemMatch);

				return itemMatch;
			}
			catch (Exception e)
			{
				
				throw new ArgumentNullException(e.Message, e);
			}
		}

        #endregion

        #region Earlier Methods
        /// <summary>
        /// Returns the first EServer among the dictionary's values that MatchEServer accepts, or
        /// null. The criteria are lowercased here because MatchEServer lowercases only the server's
        /// side, and a null criterion matches any server.
        /// </summary>
        private static EServer FindEServer(Dictionary<string, Resource> resources, string computer, string progid = null, string url = null)
		{
			url = url == null ? url : url.ToLower();
			progid = progid == null ? progid : progid.ToLower();
			computer = computer == null ? computer : computer.ToLower();

			foreach (var resource in resources.Values)
			{
				if (resource is EServer server)
				{
					if (MatchEServer(server, computer, progid, url))
					{
						return server;
					}
				}
            }
			return null;
		}

		/// <summary>
		/// Runs the same search over the servers of one computer.
		/// </summary>
		private static EServer FindEServer(EComputer ecomputer, string computer, string progid = null, string url = null)
		{
			url = url == null ? url : url.ToLower();
			progid = progid == null ? progid : progid.ToLower();
			computer = computer == null ? computer : computer.ToLower();

			foreach (EServer server in ecomputer.Servers)
			{
				if (MatchEServer(server, computer, progid, url))
				{
					return server;
				}
			}

			return null;
		}

		/// <summary>
		/// A server without a ProgID never matches. Each non-empty criterion must equal the
		/// server's computer BrowsePath, ProgID or Url, ignoring case, and empty criteria are
		/// skipped.
		/// </summary>
		private static bool MatchEServer(EServer server, string computer, string progid = null, string url = null)
		{
			if (server == null || string.IsNullOrEmpty(server.ProgID))
			{
				return false;
			}

			if (!string.IsNullOrEmpty(computer) && server.Computer.BrowsePath.ToLower() != computer)
			{
				return false;
			}

			bool hasProgId = !string.IsNullOrEmpty(progid);
			bool hasUrl = !string.IsNullOrEmpty(url);

			if (hasProgId && server.ProgID.ToLower() != progid)
			{
				if (server is UAServerMimic && (server.Url + "->" + server.ProgID).ToLower() == progid)
					return true;
				return false;
			}

			if (hasUrl && server.Url.ToLower() != url)
			{
				return false;
			}

			return true;
		}

        #endregion
    }
}
