/*
 * Handles menu and toolbar actions for the alarm-and-event list and the item lists, and turns
 * selected items into Modbus slave and master configuration files. Each action reads the shared
 * focus state (LastFocused) to decide whether its items come from the selected node of the last
 * focused tree or from the selected rows of every item list in use. The selected items go either
 * to a general CSV save or to CreateModbusSlaveCSV. CreateModbusSlaveCSV sizes each item with
 * GetModbusAddressLength, gives it consecutive addresses in one of four tables, and writes a slave
 * file and a matching master file. Small factory methods describe the two Modbus plugin servers,
 * and the drag-drop check recognises the slave server by the URL path its factory builds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static CommonInterfaces.Utilities;
using ServerType = CommonInterfaces.Utilities.ServerType;
using Debugging;
using Expert_Server_Configuration;
using OPCExpert.Modals;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Resources.InterProcess_Resources;
using Resources.Modals;
using static Resources.InterProcess.Excelxml;

namespace OPCExpert;

public partial class MainForm : Form
{
	/// <summary>
	/// Removes every selected row from the alarm-and-event list; with nothing selected it returns
	/// at once.
	/// </summary>
	private void ts_AEDelete_Click(object sender, EventArgs e)
	{
		if (lvAEItems.SelectedItems.Count <= 0)
		{
			return;
		}
		// The selection is copied into a separate list first, so removing rows does not change the
		// collection being walked.
		List<ListViewItem> selected = lvAEItems.SelectedItems.Cast<ListViewItem>().ToList();
		selected.ForEach(delegate(ListViewItem l)
		{
			l.Remove();
		});
	}

	/// <summary>
	/// Empties the alarm-and-event list in one step, whether or not anything is selected.
	/// </summary>
	private void ts_AEClearAll_Click(object sender, EventArgs e)
	{
		lvAEItems.Items.Clear();
	}

	private void ts_AEProperties_Click(object sender, EventArgs e)
	{
		// SelectedItems[0] throws when nothing is selected, so the empty case yields null and the
		// null check after it skips the dialog.
		ListViewItem listViewItem = (lvAEItems.SelectedItems.Count > 0) ? lvAEItems.SelectedItems[0] : null;
		if (listViewItem != null)
		{
			// The row tag is cast with as, so a row whose tag is not an event notification hands
			// null to the dialog.
			AandEItemProperties aandEItemProperties = new AandEItemProperties(listViewItem.Tag as Opc.Ae.EventNotification);
			aandEItemProperties.ShowDialog();
		}
	}

	/// <summary>
	/// Subscribes every item named "All Alarms and Events" on the selected alarm-and-event server,
	/// on a background worker so the UI thread is not blocked.
	/// </summary>
	private void ts_subscribeAllEvents_Click(object sender, EventArgs e)
	{
		// Reads the right tree if it had focus last, otherwise the left, and expects its selected
		// node to carry an AEServer.
		AEServer aeServer = ((LastFocused == eFocused.RightTree) ? ((TreeView)tvRightTree) : ((TreeView)tvLeftTree)).SelectedNode.Tag as AEServer;
		// The friendly-name match can give zero, one or several items; all of them are passed on.
		IEnumerable<EItem> values = from i in aeServer.Items.Values
			where i.UserFriendlyName == "All Alarms and Events"
			select i;
		BackgroundWorker backgroundWorker = new BackgroundWorker();
		backgroundWorker.DoWork += BackgroundThread_Work;
		backgroundWorker.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
		// The worker receives one positional list: the operation to perform, the matched items,
		// then 0, in that order.
		List<object> argument = new List<object>();
		argument.Add(new MethodToPerform(Method.SubscribeItems));
		argument.Add(values.ToList());
		argument.Add(0);
		backgroundWorker.RunWorkerAsync(argument);
		// Makes the alarm-and-event list visible so incoming events can be seen.
		EnsureListViewVisible(lvAEItems);
	}

	/// <summary>
	/// Flips the selection of each row in every item list in use; it does nothing unless an item
	/// list had focus last.
	/// </summary>
	private void TSMI_InvertSelection_Click(object sender, EventArgs e)
	{
		if (LastFocused != eFocused.ItemListView)
		{
			return;
		}
		foreach (KeyValuePair<ListView, List<EItem>> current in m_Listviews)
		{
			if (!IsListInUse(current.Key))
			{
				continue;
			}
			for (int i = 0; i < current.Key.Items.Count; i++)
			{
				current.Key.Items[i].Selected = !current.Key.Items[i].Selected;
			}
		}
	}

	/// <summary>
	/// Saves the selected items to a CSV file with the default column set, asking for a file only
	/// the first time.
	/// </summary>
	private void TSMI_SaveSelectedItems_Click(object sender, EventArgs e)
	{
		try
		{
			List<EItem> _selectedItems = new List<EItem>();
			// The tree is chosen before the focus test, so tree selection is used only when no
			// item list had focus last.
			TreeView treeView = ((LastFocused == eFocused.RightTree) ? ((TreeView)tvRightTree) : ((TreeView)tvLeftTree));
			PointToClient(Cursor.Position);
			// Selected row indices are looked up in the EItem list paired with each view in
			// m_Listviews, so that list must stay in the same order as the view's rows.
			if (LastFocused == eFocused.ItemListView)
			{
				foreach (KeyValuePair<ListView, List<EItem>> m_Listview in m_Listviews)
				{
					if (!IsListInUse(m_Listview.Key))
					{
						continue;
					}
					foreach (int selectedIndex in m_Listview.Key.SelectedIndices)
					{
						_selectedItems.Add(m_Listviews[m_Listview.Key][selectedIndex]);
					}
				}
			}
			else if (treeView.SelectedNode.Tag is EItem)
			{
				// With a tree focused, only a selected node holding an EItem is saved; any other
				// node leaves the list empty.
				_selectedItems.Add(treeView.SelectedNode.Tag as EItem);
			}
			List<Resources.InterProcess.Excelxml.ExcelColumns.Column> columns = new List<Resources.InterProcess.Excelxml.ExcelColumns.Column>();
			// The empty list made above is replaced by the shared default save configuration.
			columns = Resources.InterProcess.Excelxml.ExcelColumns.RegularItemColumnsDefaultSaveConfig;
			// Once a path has been chosen, bSaveFileAvailable stays true and later saves reuse
			// sFullSaveFilePath without a dialog; cancelling the dialog returns without saving.
			if (!bSaveFileAvailable)
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = "OPC Expert CSV savefile(.csv)|*.csv";
				saveFileDialog.AddExtension = true;
				saveFileDialog.SupportMultiDottedExtensions = false;
				saveFileDialog.FileName = sOpcExpertFileName;
				saveFileDialog.InitialDirectory = Directory.GetCurrentDirectory();
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					sFullSaveFilePath = saveFileDialog.FileName;
					bSaveFileAvailable = true;
				}
				else
				{
					return;
				}
			}
			// With no items selected, nothing is written and the title is left as it was.
			if (_selectedItems.Count() > 0)
			{
				// The title shows only the file name of the save path.
				SetTitle(Licensing.LicenseManagerStatic.Licensed, Licensing.LicenseManagerStatic.MaintenanceExpired, Licensing.LicenseManagerStatic.LicensedDateExpired, Path.GetFileName(sFullSaveFilePath));
				// Export and RestartExpert(false) run in sequence on one background thread, so the
				// restart happens only after the file is written; the lambda reads
				// sFullSaveFilePath when the thread runs.
				Thread thread = new Thread(delegate ()
				{
					ExportToCSV(_selectedItems, sFullSaveFilePath, columns);
					RestartExpert(false);
				});
				// A background thread does not keep the process alive if the form closes.
				thread.IsBackground = true;
				thread.Start();
			}
		}
		catch (Exception)
		{
		}
	}

	private UAServerCreator CreateModbusSlaveServerCreator()
	{
		string serverExecutable = Path.Combine(Program.ResourceFolder, "OPC Expert Modbus Slave Plugin Server.dll");
		bool inMemory = false;
		UriBuilder uriBuilder = new UriBuilder();
		uriBuilder.Scheme = "opc.tcp";
		// The machine name is lowercased for the endpoint host.
		uriBuilder.Host = Environment.MachineName.ToLower();
		uriBuilder.Port = 57902;
		// AllowModbusDragDrop recognises the slave server by this path text in its URL.
		uriBuilder.Path = "ModbusSlaveServer";
		return new UAServerCreator("OPC Expert Modbus Slave UA Server", uriBuilder.ToString(), "OPC Expert Modbus Slave Server", UAServerCreator.ServerType.Custom, inMemory, serverExecutable);
	}

	/// <summary>
	/// Describes the slave server as a DA server with a fixed ProgID and GUID.
	/// </summary>
	private ServerInfo CreateModbusSlaveServerInfo()
	{
		return new ServerInfo
		{
			Vendor = "Northwind Automation",
			Description = "OPC Expert Modbus Slave DA Server",
			ProgID = "OPC.Expert.Modbus.Slave.Server",
			GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200724000000",
			Type = ServerType.DA
		};
	}

	/// <summary>
	/// Describes the Modbus master plugin server the same way as the slave, on port 57903 with path
	/// ModbusMasterServer.
	/// </summary>
	private UAServerCreator CreateModbusMasterServerCreator()
	{
		string serverExecutable = Path.Combine(Program.ResourceFolder, "OPC Expert Modbus Master Plugin Server.dll");
		bool inMemory = false;
		UriBuilder uriBuilder = new UriBuilder();
		uriBuilder.Scheme = "opc.tcp";
		uriBuilder.Host = Environment.MachineName.ToLower();
		uriBuilder.Port = 57903;
		uriBuilder.Path = "ModbusMasterServer";
		return new UAServerCreator("OPC Expert Modbus Master UA Server", uriBuilder.ToString(), "OPC Expert Modbus Master Server", UAServerCreator.ServerType.Custom, inMemory, serverExecutable);
	}

	/// <summary>
	/// Describes the master server as a DA server with its own fixed ProgID and GUID.
	/// </summary>
	private ServerInfo CreateModbusMasterServerInfo()
	{
		return new ServerInfo
		{
			Vendor = "Northwind Automation",
			Description = "OPC Expert Modbus Master DA Server",
			ProgID = "OPC.Expert.Modbus.Master.Server",
			GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200728000000",
			Type = ServerType.DA
		};
	}

	private void TSMI_ModbusSlaveGetSourceItem_Click(object sender, EventArgs e)
	{
	}

	/// <summary>
	/// Collects the selected items the same way as the CSV save and converts them into Modbus slave
	/// rows.
	/// </summary>
	private void TSMI_ModbusSlaveGenerateCSV_Click(object sender, EventArgs e)
	{
		List<EItem> selectedItems = new List<EItem>();
		// The server clipboard is reset to an empty list each time this runs.
		_serverClipboard = new List<Resource>();
		try
		{
			TreeView treeView = ((LastFocused == eFocused.RightTree) ? ((TreeView)tvRightTree) : ((TreeView)tvLeftTree));
			Point location = PointToClient(Cursor.Position);
			if (LastFocused == eFocused.ItemListView)
			{
				foreach (KeyValuePair<ListView, List<EItem>> m_Listview in m_Listviews)
				{
					if (!IsListInUse(m_Listview.Key))
					{
						continue;
					}
					foreach (int selectedIndex in m_Listview.Key.SelectedIndices)
					{
						selectedItems.Add(m_Listviews[m_Listview.Key][selectedIndex]);
					}
				}
			}
			else if (treeView.SelectedNode.Tag is EItem)
			{
				selectedItems.Add(treeView.SelectedNode.Tag as EItem);
			}
			// An empty selection still reaches the converter, which then reports that nothing
			// could be converted, unless sample rows are added.
			CreateModbusSlaveCSV(selectedItems);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Builds one slave row and one matching master record per convertible item, in the order
	/// given, and reports each skipped item to the message list.
	/// </summary>
	private void CreateModbusSlaveCSV(List<EItem> items)
	{
		// The two lists grow together: each accepted item adds one entry to both.
		List<CsvModbusSlaveFile> slaveItems = new List<CsvModbusSlaveFile>();
		List<CsvFile> masterItems = new List<CsvFile>();
		// Each of the four tables keeps its own next-free-address counter, all starting from the
		// configured default start address.
		int coilAddress = ExpertConfiguration.Options.ModbusSlaveDefaultStartAddress;
		int discreteInputAddress = ExpertConfiguration.Options.ModbusSlaveDefaultStartAddress;
		int holdingRegisterAddress = ExpertConfiguration.Options.ModbusSlaveDefaultStartAddress;
		int inputRegisterAddress = ExpertConfiguration.Options.ModbusSlaveDefaultStartAddress;
		LogTrace.WriteInfo("Entering CreateModbusSlaveCSV");
		string backendInterfaceSubstring;
		int startAddress;
		// The heartbeat sample rows are added before any user item and carry fixed address 1. With
		// the option on, the counters are moved past the addresses the sample rows occupy.
		if (ExpertConfiguration.Options.ModbusSlaveAddHeartbeatItems)
		{
			List<CsvFile> masterRecords;
			List<CsvModbusSlaveFile> modbusSlaveSampleItems = GetModbusSlaveSampleItems(out masterRecords);
			slaveItems.AddRange(modbusSlaveSampleItems);
			masterItems.AddRange(masterRecords);
			// The sample rows take address 1 in the coil, discrete input and holding register
			// tables and addresses 1-2 in the input registers, so those counters start at least at
			// 2, 2, 2 and 3; a higher configured start is kept.
			coilAddress = Math.Max(coilAddress, 2);
			discreteInputAddress = Math.Max(discreteInputAddress, 2);
			holdingRegisterAddress = Math.Max(holdingRegisterAddress, 2);
			inputRegisterAddress = Math.Max(inputRegisterAddress, 3);
		}
		foreach (EItem item in items)
		{
			CsvModbusSlaveFile csvModbusSlaveFile = new CsvModbusSlaveFile();
			ResourceInfo resourceInfo = new ResourceInfo("N/A", "N/A");
			ResourceQueue resourceQueue = new ResourceQueue();
			resourceInfo.Source = "OPC Expert";
			// Width in table addresses; a value below 1 means the data type cannot be mapped, so
			// the item gets an error message and no row in either file.
			int modbusAddressLength = GetModbusAddressLength(item.Properties.DataType);
			if (modbusAddressLength < 1)
			{
				LogTrace.WriteInfo(string.Format("OPC Expert is unable to add item \"{0}\" to Modbus Slave: {1} is an invalid Modbus Slave Datatype", item.GetItemIdentifier(), item.Properties.DataType));
				resourceInfo.MessageLevel = ResourceInfo.Level.Error;
				resourceInfo.ErrorCode = 23112401u;
				resourceInfo.Description = "OPC Expert is unable to add item \"" + item.UserFriendlyName + "\" to Modbus Slave due to the reason below:" + Environment.NewLine + "Data type \"" + item.Properties.DataType.Name + "\" is invalid for Modbus Slave" + Environment.NewLine + Environment.NewLine + "Item Information:" + Environment.NewLine + "Name: " + item.UserFriendlyName + Environment.NewLine + "Path: " + item.BrowsePath + Environment.NewLine + "ID: " + item.GetItemIdentifier() + Environment.NewLine + "Data Type: " + item.Properties.DataType.Name;
				resourceQueue.Enqueue(resourceInfo);
				SendMessageToListView(resourceQueue);
			}
			else
			{
				// Table choice: writeable bool goes to Coils, other writeable types to Holding
				// Registers, read-only bool to Discretes Input, and other read-only types to Input
				// Registers.
				if (item.Properties.Writeable)
				{
					if (item.Properties.DataType == typeof(bool))
					{
						// The item fits if its last address, start + length - 1, is at most 65536;
						// for example a coil at 65536 of length 1 fits, after which the counter is
						// 65537 and the next coil is refused.
						if (modbusAddressLength > 0 && coilAddress + modbusAddressLength - 1 <= 65536)
						{
							backendInterfaceSubstring = "Coils";
							csvModbusSlaveFile.AddressRange = coilAddress.ToString();
							csvModbusSlaveFile.Length = modbusAddressLength.ToString();
							if (modbusAddressLength > 1)
							{
								// Items that take more than one address show the whole range in
								// their name, for example "Valve(Coil Address 5-6)".
								csvModbusSlaveFile.Name = $"{item.UserFriendlyName}(Coil Address {coilAddress}-{coilAddress + modbusAddressLength - 1})";
							}
							else
							{
								csvModbusSlaveFile.Name = $"{item.UserFriendlyName}(Coil Address {coilAddress})";
							}
							// The first address is kept for the master record before the counter
							// moves past this item.
							startAddress = coilAddress;
							coilAddress += modbusAddressLength;
						}
						else
						{
							resourceInfo.MessageLevel = ResourceInfo.Level.Error;
							resourceInfo.ErrorCode = 23112401u;
							resourceInfo.Description = "OPC Expert is unable to item \"" + item.UserFriendlyName + "\" to Modbus Slave: Not enough address space for " + item.GetItemIdentifier() + " in the Coils";
							resourceQueue.Enqueue(resourceInfo);
							SendMessageToListView(resourceQueue);
							LogTrace.WriteInfo("OPC Expert is unable to add item \"" + item.GetItemIdentifier() + "\" to Modbus Slave: Not enough address space for " + item.GetItemIdentifier() + " in the Coils");
							// An item with no room produces an error message and neither a slave
							// row nor a master record; later items are still tried in their own
							// tables.
							continue;
						}
					}
					else if (modbusAddressLength > 0 && holdingRegisterAddress + modbusAddressLength - 1 <= 65536)
					{
						backendInterfaceSubstring = "Holding Registers";
						csvModbusSlaveFile.AddressRange = holdingRegisterAddress.ToString();
						csvModbusSlaveFile.Length = modbusAddressLength.ToString();
						if (modbusAddressLength > 1)
						{
							csvModbusSlaveFile.Name = $"{item.UserFriendlyName} (HR Address {holdingRegisterAddress}-{holdingRegisterAddress + modbusAddressLength - 1} )";
						}
						else
						{
							csvModbusSlaveFile.Name = $"{item.UserFriendlyName} (HR Address {holdingRegisterAddress})";
						}
						startAddress = holdingRegisterAddress;
						// Advancing by the item's width keeps holding register ranges back to
						// back; for example 4-byte floats from start 1 take 1-2, 3-4, and so on.
						holdingRegisterAddress += modbusAddressLength;
					}
					else
					{
						LogTrace.WriteInfo("OPC Expert is unable to add item \"" + item.GetItemIdentifier() + "\" to Modbus Slave: Not enough address space for " + item.GetItemIdentifier() + " in the Holding Registers");
						resourceInfo.MessageLevel = ResourceInfo.Level.Error;
						resourceInfo.ErrorCode = 23112401u;
						resourceInfo.Description = "OPC Expert is unable to add item \"" + item.GetItemIdentifier() + "\" to Modbus Slave: Not enough address space for " + item.GetItemIdentifier() + " in the Holding Regiters";
						resourceQueue.Enqueue(resourceInfo);
						SendMessageToListView(resourceQueue);
						continue;
					}
				}
				else if (item.Properties.DataType == typeof(bool))
				{
					if (modbusAddressLength > 0 && discreteInputAddress + modbusAddressLength - 1 <= 65536)
					{
						backendInterfaceSubstring = "Discretes Input";
						csvModbusSlaveFile.AddressRange = discreteInputAddress.ToString();
						csvModbusSlaveFile.Length = modbusAddressLength.ToString();
						if (modbusAddressLength > 1)
						{
							csvModbusSlaveFile.Name = $"{item.UserFriendlyName} (DI Address {discreteInputAddress}-{discreteInputAddress + modbusAddressLength - 1})";
						}
						else
						{
							csvModbusSlaveFile.Name = $"{item.UserFriendlyName} (DI Address {discreteInputAddress})";
						}
						startAddress = discreteInputAddress;
						// Read-only bool items fill the discrete input table with the same fit
						// rule as coils.
						discreteInputAddress += modbusAddressLength;
					}
					else
					{
						resourceInfo.MessageLevel = ResourceInfo.Level.Error;
						resourceInfo.ErrorCode = 23112401u;
						resourceInfo.Description = "OPC Expert is unable to add item \"" + item.GetItemIdentifier() + "\" to Modbus Slave: Not enough address space for " + item.GetItemIdentifier() + " in the Discretes Inputs";
						resourceQueue.Enqueue(resourceInfo);
						SendMessageToListView(resourceQueue);
						LogTrace.WriteInfo("OPC Expert is unable to add item \"" + item.GetItemIdentifier() + "\" to Modbus Slave: Not enough address space for " + item.GetItemIdentifier() + " in the Discretes Inputs");
						continue;
					}
				}
				else if (modbusAddressLength > 0 && inputRegisterAddress + modbusAddressLength - 1 <= 65536)
				{
					backendInterfaceSubstring = "Input Registers";
					csvModbusSlaveFile.AddressRange = inputRegisterAddress.ToString();
					csvModbusSlaveFile.Length = modbusAddressLength.ToString();
					if (modbusAddressLength > 1)
					{
						csvModbusSlaveFile.Name = $"{item.UserFriendlyName} (IR Address {inputRegisterAddress}-{inputRegisterAddress + modbusAddressLength - 1})";
					}
					else
					{
						csvModbusSlaveFile.Name = $"{item.UserFriendlyName} (IR Address {inputRegisterAddress})";
					}
					startAddress = inputRegisterAddress;
					// Input register items use the same fit rule and advance their own counter.
					inputRegisterAddress += modbusAddressLength;
				}
				else
				{
					LogTrace.WriteInfo("OPC Expert is unable to add item \"" + item.GetItemIdentifier() + "\" to Modbus Slave: Not enough address space for " + item.GetItemIdentifier() + " in the Input Registers");
					resourceInfo.MessageLevel = ResourceInfo.Level.Error;
					resourceInfo.ErrorCode = 23112401u;
					resourceInfo.Description = "OPC Expert is unable to add item \"" + item.GetItemIdentifier() + "\" to Modbus Slave: Not enough address space for " + item.GetItemIdentifier() + " in the Input Registers";
					resourceQueue.Enqueue(resourceInfo);
					SendMessageToListView(resourceQueue);
					continue;
				}
				// The type column holds the .NET type name, such as Int32 or Boolean.
				csvModbusSlaveFile.ItemType = item.Properties.DataType.Name.ToString();
				// Update rates below 100 are replaced with 1000; for example 50 becomes "1000"
				// while 250 stays "250".
				if (item.Properties.UpdateRate >= 100)
				{
					csvModbusSlaveFile.ScanRate = item.Properties.UpdateRate.ToString();
				}
				else
				{
					csvModbusSlaveFile.ScanRate = "1000";
				}
				item.GetItemIdentifier();
				// The slave item ID is the table name, "->", then the item identifier with every
				// "->" removed; for example "A->B" in holding registers gives "Holding
				// Registers->AB".
				csvModbusSlaveFile.ItemID = backendInterfaceSubstring + "->" + item.GetItemIdentifier().Replace("->", "");
				csvModbusSlaveFile.BackendInterface = backendInterfaceSubstring;
				csvModbusSlaveFile.SourceProgID = item.Server.GetIdentifier();
				csvModbusSlaveFile.SourceComputer = item.Server.Computer.BrowsePath;
				csvModbusSlaveFile.SourceItemID = item.GetItemIdentifier();
				// The master record points back at the slave row: same table, item ID and name, on
				// port 502, with the address written as start-end, for example "10-11" for a width
				// of 2 starting at 10.
				CsvFile csvFile = new CsvFile();
				csvFile.Port = "502";
				csvFile.ModbusBackendInterface = backendInterfaceSubstring;
				csvFile.ModbusAddress = startAddress.ToString() + "-" + (startAddress + modbusAddressLength - 1).ToString();
				csvFile.SourceItemID = csvModbusSlaveFile.ItemID;
				csvFile.SourceItemName = csvModbusSlaveFile.Name;
				// Each master record names the same exported master server built from the local
				// machine name.
				csvFile.SourceServerIdentifier = "modbusmaster://" + Environment.MachineName + ":502/OPC Modbus Master Exported Server";
				csvFile.SourceServer = "OPC Modbus Master Exported Server";
				csvFile.SourceDataType = csvModbusSlaveFile.ItemType;
				csvFile.SourceServerType = "Resources.ModbusMasterItem";
				masterItems.Add(csvFile);
				slaveItems.Add(csvModbusSlaveFile);
			}
		}
		// slaveItems includes any sample rows, so with heartbeat items enabled the files are
		// always written and the failure message below is never reached.
		if (slaveItems.Count > 0)
		{
			// The slave file is written to a fixed name in the slave server folder under the
			// install location, and the summary is sent only if the export reports success.
			if (Resources.InterProcess.Excelxml.ExportToCSVModbusSlave(slaveItems, Path.Combine(Program.ExpertLocation, "OPC Expert Modbus Slave Server", "OPC Expert Modbus Slave items.csv")))
			{
				ResourceInfo resourceInfo2 = new ResourceInfo("N/A", Environment.MachineName);
				ResourceQueue resourceQueue2 = new ResourceQueue();
				resourceInfo2.ErrorCode = 2264924160u;
				resourceInfo2.Source = "OPC Expert";
				resourceInfo2.MessageLevel = ResourceInfo.Level.Information;
				// Requested counts the passed items, while Success counts every slave row, sample
				// rows included.
				resourceInfo2.Description = "Finished configuration of OPC UA Server Modbus Slave Server: " + Environment.NewLine + "Requested: " + items.Count().ToString() + Environment.NewLine + "Success: " + slaveItems.Count().ToString() + Environment.NewLine + "Failure: " + (items.Count() - slaveItems.Count()).ToString();
				resourceQueue2.Enqueue(resourceInfo2);
				SendMessageToListView(resourceQueue2);
				LogTrace.WriteInfo($"OPC Expert converted {slaveItems.Count()} out of {items.Count()} items into Modbus slave items");
			}
			// The master file is written to the same folder whether or not the slave export
			// reported success.
			if (masterItems.Count() > 0)
			{
				Resources.InterProcess.Excelxml.ExportToCSV(masterItems, Path.Combine(Program.ExpertLocation, "OPC Expert Modbus Slave Server", "OPC Expert Modbus Master Items.csv"));
				ResourceInfo resourceInfo3 = new ResourceInfo("N/A", Environment.MachineName);
				ResourceQueue resourceQueue3 = new ResourceQueue();
				resourceInfo3.ErrorCode = 2264924160u;
				resourceInfo3.Source = "OPC Expert";
				resourceInfo3.MessageLevel = ResourceInfo.Level.Information;
				resourceInfo3.Description = "OPC Expert exported file \"OPC Expert Modbus Master Items.csv\"" + Environment.NewLine + "Exported file contains Modbus Master items corasponding to the exported Slave items";
				resourceQueue3.Enqueue(resourceInfo3);
				SendMessageToListView(resourceQueue3);
				LogTrace.WriteInfo($"OPC Expert converted {slaveItems.Count()} out of {items.Count()} items into Modbus slave items");
			}
		}
		else
		{
			// Reached only when no slave row exists at all, meaning every item was rejected and no
			// sample rows were added.
			ResourceInfo resourceInfo4 = new ResourceInfo("N/A", "N/A");
			ResourceQueue resourceQueue4 = new ResourceQueue();
			resourceInfo4.Source = "OPC Expert";
			resourceInfo4.MessageLevel = ResourceInfo.Level.Information;
			resourceInfo4.Description = "OPC Expert is unable to convert selected items into modbus slave items";
			resourceQueue4.Enqueue(resourceInfo4);
			SendMessageToListView(resourceQueue4);
		}
		LogTrace.WriteInfo("Exiting CreateModbusSlaveCSV");
	}

	/// <summary>
	/// Returns how many table addresses a value of the given type takes: 1 for 8- and 16-bit types
	/// and bool, 2 for 32-bit types, 4 for 64-bit types, and -1 for types it does not support.
	/// </summary>
	private int GetModbusAddressLength(Type passedType)
	{
		if (passedType == typeof(ushort) || passedType == typeof(sbyte) || passedType == typeof(bool) || passedType == typeof(char) || passedType == typeof(byte) || passedType == typeof(short))
		{
			return 1;
		}
		if (passedType == typeof(uint) || passedType == typeof(int) || passedType == typeof(float))
		{
			return 2;
		}
		if (passedType == typeof(double) || passedType == typeof(long) || passedType == typeof(ulong))
		{
			return 4;
		}
		if (passedType == typeof(string))
		{
			// Strings use the configured size only when it is from 1 to 1023; for example a
			// setting of 20 gives 20, while 0 or 2000 give 4.
			if (ExpertConfiguration.Options.ModbusSlaveDefaultStringSize > 0 && ExpertConfiguration.Options.ModbusSlaveDefaultStringSize < 1024)
			{
				return ExpertConfiguration.Options.ModbusSlaveDefaultStringSize;
			}
			return 4;
		}
		return -1;
	}

	/// <summary>
	/// Builds the four fixed heartbeat sample rows, one per table, all fed from the same source
	/// item, plus a master record for each through the out list.
	/// </summary>
	private List<CsvModbusSlaveFile> GetModbusSlaveSampleItems(out List<CsvFile> masterRecords)
	{
		List<CsvModbusSlaveFile> slaveItems = new List<CsvModbusSlaveFile>();
		masterRecords = new List<CsvFile>();
		CsvModbusSlaveFile csvModbusSlaveFile = new CsvModbusSlaveFile();
		csvModbusSlaveFile.SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat";
		csvModbusSlaveFile.Name = "Coils Example";
		csvModbusSlaveFile.ItemID = "Coils->Coils Example_1";
		csvModbusSlaveFile.AddressRange = "1";
		csvModbusSlaveFile.Length = "1";
		csvModbusSlaveFile.BackendInterface = "Coils";
		// The sample type names are written as fixed strings, not taken from a .NET type name.
		csvModbusSlaveFile.ItemType = "Bool";
		csvModbusSlaveFile.ScanRate = "1000";
		slaveItems.Add(csvModbusSlaveFile);
		CsvFile csvFile = new CsvFile();
		csvFile.Port = "502";
		csvFile.ModbusBackendInterface = csvModbusSlaveFile.BackendInterface;
		csvFile.ModbusAddress = 1.ToString() + "-" + 1.ToString();
		csvFile.SourceItemID = csvModbusSlaveFile.ItemID;
		csvFile.SourceItemName = csvModbusSlaveFile.Name;
		csvFile.SourceServerIdentifier = "modbusmaster://" + Environment.MachineName + ":502/OPC Modbus Master Exported Server";
		csvFile.SourceServer = "OPC Modbus Master Exported Server";
		csvFile.SourceDataType = csvModbusSlaveFile.ItemType;
		csvFile.SourceServerType = "Resources.ModbusMasterItem";
		masterRecords.Add(csvFile);
		CsvModbusSlaveFile csvModbusSlaveFile2 = new CsvModbusSlaveFile();
		csvModbusSlaveFile2.SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat";
		csvModbusSlaveFile2.Name = "Discretes Input Example";
		csvModbusSlaveFile2.ItemID = "Discretes Input->Discretes Input Example_1";
		csvModbusSlaveFile2.AddressRange = "1";
		csvModbusSlaveFile2.Length = "1";
		csvModbusSlaveFile2.BackendInterface = "Discretes Input";
		csvModbusSlaveFile2.ItemType = "Bool";
		csvModbusSlaveFile2.ScanRate = "1000";
		slaveItems.Add(csvModbusSlaveFile2);
		CsvFile csvFile2 = new CsvFile();
		csvFile2.Port = "502";
		csvFile2.ModbusBackendInterface = csvModbusSlaveFile2.BackendInterface;
		csvFile2.ModbusAddress = 1.ToString() + "-" + 1.ToString();
		csvFile2.SourceItemID = csvModbusSlaveFile2.ItemID;
		csvFile2.SourceItemName = csvModbusSlaveFile2.Name;
		csvFile2.SourceServerIdentifier = "modbusmaster://" + Environment.MachineName + ":502/OPC Modbus Master Exported Server";
		csvFile2.SourceServer = "OPC Modbus Master Exported Server";
		csvFile2.SourceDataType = csvModbusSlaveFile2.ItemType;
		csvFile2.SourceServerType = "Resources.ModbusMasterItem";
		masterRecords.Add(csvFile2);
		CsvModbusSlaveFile csvModbusSlaveFile3 = new CsvModbusSlaveFile();
		csvModbusSlaveFile3.SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat";
		csvModbusSlaveFile3.Name = "Holding Registers Example";
		csvModbusSlaveFile3.ItemID = "Holding Registers->Holding Registers Example_1";
		csvModbusSlaveFile3.AddressRange = "1";
		csvModbusSlaveFile3.Length = "1";
		csvModbusSlaveFile3.BackendInterface = "Holding Registers";
		csvModbusSlaveFile3.ItemType = "Short";
		csvModbusSlaveFile3.ScanRate = "1000";
		slaveItems.Add(csvModbusSlaveFile3);
		CsvFile csvFile3 = new CsvFile();
		csvFile3.Port = "502";
		csvFile3.ModbusBackendInterface = csvModbusSlaveFile3.BackendInterface;
		csvFile3.ModbusAddress = 1.ToString() + "-" + 1.ToString();
		csvFile3.SourceItemID = csvModbusSlaveFile3.ItemID;
		csvFile3.SourceItemName = csvModbusSlaveFile3.Name;
		csvFile3.SourceServerIdentifier = "modbusmaster://" + Environment.MachineName + ":502/OPC Modbus Master Exported Server";
		csvFile3.SourceServer = "OPC Modbus Master Exported Server";
		csvFile3.SourceDataType = csvModbusSlaveFile3.ItemType;
		csvFile3.SourceServerType = "Resources.ModbusMasterItem";
		masterRecords.Add(csvFile3);
		CsvModbusSlaveFile csvModbusSlaveFile4 = new CsvModbusSlaveFile();
		csvModbusSlaveFile4.SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat";
		csvModbusSlaveFile4.Name = "Input Registers Example";
		csvModbusSlaveFile4.ItemID = "Input Registers->Input Registers Example_1";
		csvModbusSlaveFile4.AddressRange = "1";
		// This is the only sample row that is two addresses wide, which is why
		// CreateModbusSlaveCSV starts input registers at 3.
		csvModbusSlaveFile4.Length = "2";
		csvModbusSlaveFile4.BackendInterface = "Input Registers";
		csvModbusSlaveFile4.ItemType = "Int32";
		csvModbusSlaveFile4.ScanRate = "1000";
		slaveItems.Add(csvModbusSlaveFile4);
		CsvFile csvFile4 = new CsvFile();
		csvFile4.Port = "502";
		csvFile4.ModbusBackendInterface = csvModbusSlaveFile4.BackendInterface;
		// Each sample master record is written with the address text "1-1".
		csvFile4.ModbusAddress = 1.ToString() + "-" + 1.ToString();
		csvFile4.SourceItemID = csvModbusSlaveFile4.ItemID;
		csvFile4.SourceItemName = csvModbusSlaveFile4.Name;
		csvFile4.SourceServerIdentifier = "modbusmaster://" + Environment.MachineName + ":502/OPC Modbus Master Exported Server";
		csvFile4.SourceServer = "OPC Modbus Master Exported Server";
		csvFile4.SourceDataType = csvModbusSlaveFile4.ItemType;
		csvFile4.SourceServerType = "Resources.ModbusMasterItem";
		masterRecords.Add(csvFile4);
		return slaveItems;
	}

	/// <summary>
	/// Allows a drop only when an EItem is dragged onto a UA branch whose server URL contains
	/// "modbusslaveserver", compared case-insensitively; any other pair is refused.
	/// </summary>
	private bool AllowModbusDragDrop(Resource rSource, Resource rDestination)
	{
		Resource resource = rSource;
		if (!(resource is EItem eItem))
		{
			return false;
		}
		Resource resource2 = rDestination;
		if (!(resource2 is UABranch uABranch))
		{
			return false;
		}
		return uABranch.Server.Url.ToLower().Contains("ModbusSlaveServer".ToLower());
	}

	/// <summary>
	/// Opens the add-item dialog pre-filled from the dragged item and the target branch; any
	/// exception is logged, not passed on.
	/// </summary>
	private void CreateModbusItemDialog(UABranch destination, EItem item)
	{
		try
		{
			using AddModbusItemDialog addModbusItemDialog = new AddModbusItemDialog();
			// The source ID uses the datapool form of the identifier, with "->" as the separator.
			addModbusItemDialog.SourceItemID = item.GetDatapoolIdentifier(true, "->");
			addModbusItemDialog.UserFriendlyName = item.UserFriendlyName;
			// The proposed path is the branch's browse path, its separator, then the item's
			// friendly name.
			addModbusItemDialog.Path = destination.BrowsePath + destination.DirectoryPathSeparator + item.UserFriendlyName;
			// The suggested table is derived from the item by the dialog's own interface helper.
			addModbusItemDialog.BackendInterface = AddModbusItemDialog.ModbusBackendInterfaces.GetInterface(item);
			if (addModbusItemDialog.ShowDialog() == DialogResult.OK)
			{
				CsvModbusSlaveFile modbusItem = addModbusItemDialog.GetModbusItem();
			}
		}
		catch (Exception ex)
		{
			// The using declaration has already disposed the dialog when this runs, and the error
			// goes only to the trace log.
			LogTrace.WriteError($"23112101 - An error occurred while creating modbus item for \"{item.GetItemIdentifier()}\". Error: {ex}");
		}
	}
}
