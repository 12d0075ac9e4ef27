using System;
using System.Drawing;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Resources;
using Resources.InterProcess;
using Resources.InterProcess_Resources;

namespace OPCExpert
{
	/// <summary>
	/// Adds one item to a Modbus slave server: the source item is served in a Modbus area
	/// (coils, discrete inputs, holding or input registers) at an address and length. The area
	/// starts from the item's type (ModbusBackendInterfaces.GetInterface); GetModbusItem returns
	/// the slave file row for the choice.
	/// </summary>
	public class AddModbusItemDialog : Form
	{
		/// <summary>The Modbus areas of a slave, as the slave file names them.</summary>
		public static class ModbusBackendInterfaces
		{
			public const string Coils = "Coils";
			public const string DiscretesInput = "Discretes Input";
			public const string HoldingRegisters = "Holding Registers";
			public const string InputRegisters = "Input Registers";
			public static readonly string[] All = { Coils, DiscretesInput, HoldingRegisters, InputRegisters };

			/// <summary>
			/// Writeable booleans are coils, other writeable types holding registers; read-only
			/// booleans are discrete inputs, other read-only types input registers.
			/// </summary>
			public static string GetInterface(EItem item)
			{
				bool writeable = item?.Properties?.Writeable ?? false;
				bool boolean = item?.Properties?.DataType == typeof(bool);
				return writeable ? (boolean ? Coils : HoldingRegisters) : (boolean ? DiscretesInput : InputRegisters);
			}

			/// <summary>The 16-bit registers (or bits) a value of the type takes; -1 when Modbus can't hold it.</summary>
			public static int GetLength(Type type)
			{
				if (type == typeof(ushort) || type == typeof(sbyte) || type == typeof(bool) || type == typeof(char) || type == typeof(byte) || type == typeof(short))
					return 1;
				if (type == typeof(uint) || type == typeof(int) || type == typeof(float))
					return 2;
				if (type == typeof(double) || type == typeof(long) || type == typeof(ulong))
					return 4;
				if (type == typeof(string))
				{
					int size = ExpertConfiguration.Options.ModbusSlaveDefaultStringSize;
					return size > 0 && size < 1024 ? size : 4;
				}
				return -1;
			}
		}

		public string SourceItemID { get; set; }
		public string UserFriendlyName { get { return tb_Name.Text; } set { tb_Name.Text = value; } }
		public string Path { get; set; }
		public string BackendInterface { get { return cmb_Interface.SelectedItem as string; } set { cmb_Interface.SelectedItem = value; } }

		private readonly TextBox tb_Name, tb_Source;
		private readonly ComboBox cmb_Interface, cmb_Type;
		private readonly NumericUpDown num_Address, num_Length, num_ScanRate;

		public AddModbusItemDialog()
		{
			Text = "Add Modbus Item";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(420, 250);
			Icon = Properties.Resources.OpcExpert;

			int y = 12;
			T Row<T>(string label, T control) where T : Control
			{
				Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
				control.Location = new Point(120, y);
				Controls.Add(control);
				y += 28;
				return control;
			}
			tb_Source = Row("Source item:", new TextBox { Width = 288, ReadOnly = true });
			tb_Name = Row("Name:", new TextBox { Width = 288 });
			cmb_Interface = Row("Modbus area:", new ComboBox { Width = 160, DropDownStyle = ComboBoxStyle.DropDownList });
			cmb_Interface.Items.AddRange(ModbusBackendInterfaces.All);
			cmb_Interface.SelectedIndex = 2;
			num_Address = Row("Start address:", new NumericUpDown { Width = 100, Minimum = 1, Maximum = 65536, Value = Math.Max(1, Math.Min(65536, ExpertConfiguration.Options.ModbusSlaveDefaultStartAddress)) });
			num_Length = Row("Length:", new NumericUpDown { Width = 100, Minimum = 1, Maximum = 1024, Value = 1 });
			cmb_Type = Row("Data type:", new ComboBox { Width = 160, DropDownStyle = ComboBoxStyle.DropDownList });
			cmb_Type.Items.AddRange(new object[] { "Boolean", "Int16", "UInt16", "Int32", "UInt32", "Single", "Int64", "UInt64", "Double", "String" });
			cmb_Type.SelectedIndexChanged += (s, e) =>
			{
				int length = ModbusBackendInterfaces.GetLength(Type.GetType("System." + cmb_Type.SelectedItem));
				if (length > 0) num_Length.Value = length;
			};
			num_ScanRate = Row("Scan rate (ms):", new NumericUpDown { Width = 100, Minimum = 100, Maximum = 3600000, Value = 1000 });

			var btn_Ok = new Button { Text = "OK", Location = new Point(252, 215), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(333, 215), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Ok.Click += (s, e) =>
			{
				if (String.IsNullOrWhiteSpace(tb_Name.Text))
				{
					CustomMessageBox.CustomShowDialog("Please enter a name.");
					return;
				}
				if (num_Address.Value + num_Length.Value - 1 > 65536)
				{
					CustomMessageBox.CustomShowDialog("The item does not fit below address 65536.");
					return;
				}
				DialogResult = DialogResult.OK;
			};
			Controls.Add(btn_Ok);
			Controls.Add(btn_Cancel);
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
			Load += (s, e) =>
			{
				tb_Source.Text = SourceItemID;
				string type = cmb_Interface.SelectedIndex < 2 ? "Boolean" : "Int16";
				cmb_Type.SelectedItem = type;
			};
		}

		/// <summary>The slave file row for the item: area, address, length, type and source.</summary>
		public CsvModbusSlaveFile GetModbusItem()
		{
			return new CsvModbusSlaveFile
			{
				Name = UserFriendlyName,
				ItemID = BackendInterface + "->" + UserFriendlyName,
				BackendInterface = BackendInterface,
				AddressRange = ((int)num_Address.Value).ToString(),
				Length = ((int)num_Length.Value).ToString(),
				ItemType = cmb_Type.SelectedItem as string,
				ScanRate = ((int)num_ScanRate.Value).ToString(),
				SourceItemID = SourceItemID
			};
		}
	}
}
