using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Resources.InterProcess;

namespace OPCExpert
{
	/// <summary>
	/// File > Import > Custom File: reads a delimited text file of any layout, lets the operator
	/// say which column holds the computer, server, item id, name, alias and update rate (or give
	/// one computer and server for every row), and turns each row into a save-file record
	/// (_recordsfound), which the caller writes out and opens as a save file.
	/// </summary>
	public class CustomControl : Form
	{
		public List<Excelxml.CsvFile> _recordsfound = new List<Excelxml.CsvFile>();

		private const string None = "(none)";
		private readonly TextBox tb_File, tb_Delimiter, tb_Computer, tb_Server;
		private readonly CheckBox cb_Header;
		private readonly ComboBox cmb_Computer, cmb_Server, cmb_ItemID, cmb_Name, cmb_Alias, cmb_Rate;
		private readonly DataGridView dgv_Preview;
		private List<string[]> m_rows = new List<string[]>();

		public CustomControl()
		{
			Text = "Import Custom File";
			StartPosition = FormStartPosition.CenterParent;
			Size = new Size(760, 560);
			MinimizeBox = false;
			Icon = Properties.Resources.OpcExpert;

			var top = new Panel { Dock = DockStyle.Top, Height = 190 };
			Label L(string t, int x, int y) { var l = new Label { Text = t, Location = new Point(x, y + 3), AutoSize = true }; top.Controls.Add(l); return l; }
			L("File:", 10, 10);
			tb_File = new TextBox { Location = new Point(110, 10), Width = 520 };
			var btn_Browse = new Button { Text = "...", Location = new Point(636, 9), Size = new Size(34, 23) };
			btn_Browse.Click += (s, e) =>
			{
				using (var dlg = new OpenFileDialog { Filter = "Text files (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*" })
					if (dlg.ShowDialog(this) == DialogResult.OK) { tb_File.Text = dlg.FileName; ReadFile(); }
			};
			L("Delimiter:", 10, 38);
			tb_Delimiter = new TextBox { Location = new Point(110, 38), Width = 30, Text = "," };
			cb_Header = new CheckBox { Text = "First line holds the column names", Location = new Point(160, 38), AutoSize = true, Checked = true };
			var btn_Read = new Button { Text = "Read", Location = new Point(420, 37), Size = new Size(75, 23) };
			btn_Read.Click += (s, e) => ReadFile();
			top.Controls.AddRange(new Control[] { tb_File, btn_Browse, tb_Delimiter, cb_Header, btn_Read });

			ComboBox Map(string t, int x, int y) { L(t, x, y); var c = new ComboBox { Location = new Point(x + 100, y), Width = 160, DropDownStyle = ComboBoxStyle.DropDownList }; top.Controls.Add(c); return c; }
			cmb_Computer = Map("Computer column:", 10, 70);
			cmb_Server = Map("Server column:", 10, 98);
			cmb_ItemID = Map("Item ID column:", 10, 126);
			cmb_Name = Map("Name column:", 380, 70);
			cmb_Alias = Map("Alias column:", 380, 98);
			cmb_Rate = Map("Update rate col.:", 380, 126);
			L("Or computer:", 10, 156);
			tb_Computer = new TextBox { Location = new Point(110, 156), Width = 160, Text = "localhost" };
			L("Or server:", 380, 156);
			tb_Server = new TextBox { Location = new Point(480, 156), Width = 160 };
			top.Controls.Add(tb_Computer);
			top.Controls.Add(tb_Server);

			dgv_Preview = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
			var bottom = new Panel { Dock = DockStyle.Bottom, Height = 40 };
			var btn_Ok = new Button { Text = "Import", Size = new Size(75, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right };
			var btn_Cancel = new Button { Text = "Cancel", Size = new Size(75, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
			bottom.Controls.Add(btn_Ok);
			bottom.Controls.Add(btn_Cancel);
			bottom.Layout += (s, e) => { btn_Cancel.Location = new Point(bottom.Width - 87, 8); btn_Ok.Location = new Point(bottom.Width - 168, 8); };
			btn_Ok.Click += btn_Ok_Click;
			Controls.Add(dgv_Preview);
			Controls.Add(top);
			Controls.Add(bottom);
			CancelButton = btn_Cancel;
			SetColumns(new string[0]);
		}

		private ComboBox[] Maps { get { return new[] { cmb_Computer, cmb_Server, cmb_ItemID, cmb_Name, cmb_Alias, cmb_Rate }; } }

		/// <summary>Splits one line on the delimiter, honouring double quotes.</summary>
		public static string[] SplitLine(string line, char delimiter)
		{
			var fields = new List<string>();
			var current = new System.Text.StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
				else if (c == '"') quoted = !quoted;
				else if (c == delimiter && !quoted) { fields.Add(current.ToString()); current.Clear(); }
				else current.Append(c);
			}
			fields.Add(current.ToString());
			return fields.ToArray();
		}

		private void ReadFile()
		{
			try
			{
				char delimiter = String.IsNullOrEmpty(tb_Delimiter.Text) ? ',' : (tb_Delimiter.Text == "\\t" ? '\t' : tb_Delimiter.Text[0]);
				var lines = File.ReadAllLines(tb_File.Text).Where(l => !String.IsNullOrWhiteSpace(l)).Select(l => SplitLine(l, delimiter)).ToList();
				int count = lines.Count == 0 ? 0 : lines.Max(l => l.Length);
				string[] names = cb_Header.Checked && lines.Count > 0
					? Enumerable.Range(0, count).Select(i => i < lines[0].Length && lines[0][i].Trim() != "" ? lines[0][i].Trim() : "Column " + (i + 1)).ToArray()
					: Enumerable.Range(0, count).Select(i => "Column " + (i + 1)).ToArray();
				m_rows = cb_Header.Checked ? lines.Skip(1).ToList() : lines;
				SetColumns(names);
				dgv_Preview.Columns.Clear();
				foreach (var name in names)
					dgv_Preview.Columns.Add(name, name);
				foreach (var row in m_rows.Take(200))
					dgv_Preview.Rows.Add(row.Cast<object>().ToArray());
			}
			catch (Exception ex)
			{
				CustomMessageBox.CustomShowDialog("The file could not be read: " + ex.Message);
			}
		}

		/// <summary>Offers the columns in the mapping lists, choosing those whose names fit.</summary>
		private void SetColumns(string[] names)
		{
			string[][] guesses = { new[] { "computer", "host", "node" }, new[] { "server", "progid" }, new[] { "itemid", "item id", "tag", "address", "id" }, new[] { "name", "description" }, new[] { "alias" }, new[] { "rate", "update" } };
			var maps = Maps;
			for (int m = 0; m < maps.Length; m++)
			{
				maps[m].Items.Clear();
				maps[m].Items.Add(None);
				maps[m].Items.AddRange(names);
				int guess = Array.FindIndex(names, n => guesses[m].Any(g => n.ToLower().Replace("_", " ").Contains(g)));
				maps[m].SelectedIndex = guess + 1;
			}
		}

		private static string Field(string[] row, ComboBox map)
		{
			int index = map.SelectedIndex - 1;
			return index >= 0 && index < row.Length ? row[index].Trim() : null;
		}

		private void btn_Ok_Click(object sender, EventArgs e)
		{
			if (cmb_ItemID.SelectedIndex <= 0)
			{
				CustomMessageBox.CustomShowDialog("Please choose the column that holds the item ids.");
				return;
			}
			if (cmb_Server.SelectedIndex <= 0 && String.IsNullOrWhiteSpace(tb_Server.Text))
			{
				CustomMessageBox.CustomShowDialog("Please choose the server column or enter the server.");
				return;
			}
			_recordsfound = new List<Excelxml.CsvFile>();
			foreach (var row in m_rows)
			{
				string itemid = Field(row, cmb_ItemID);
				if (String.IsNullOrEmpty(itemid))
					continue;
				string name = Field(row, cmb_Name);
				_recordsfound.Add(new Excelxml.CsvFile
				{
					SourceComputer = Field(row, cmb_Computer) ?? tb_Computer.Text.Trim(),
					SourceProgID = Field(row, cmb_Server) ?? tb_Server.Text.Trim(),
					SourceServer = Field(row, cmb_Server) ?? tb_Server.Text.Trim(),
					SourceItemID = itemid,
					SourceItemName = String.IsNullOrEmpty(name) ? itemid : name,
					SourceItemAlias = Field(row, cmb_Alias) ?? "",
					UpdateRate = Field(row, cmb_Rate) ?? ""
				});
			}
			if (_recordsfound.Count == 0)
			{
				CustomMessageBox.CustomShowDialog("No rows with an item id were found.");
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
