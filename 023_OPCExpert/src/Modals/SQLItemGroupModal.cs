using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Resources;

namespace OPCExpert
{
	/// <summary>
	/// Create SQL items from a table: the operator picks a table of the connected database, the
	/// column that names each item and the column that holds its value; the caller then creates
	/// one item per row (SQLArchiveServer.CreateTableItems(sTableName, sName, sValue)).
	/// </summary>
	public class SQLItemGroupModal : Form
	{
		public string sTableName { get { return lb_Tables.SelectedItem?.ToString(); } }
		public string sName { get { return lb_NameColumn.SelectedItem?.ToString(); } }
		public string sValue { get { return lb_ValueColumn.SelectedItem?.ToString(); } }

		private readonly ListBox lb_Tables, lb_NameColumn, lb_ValueColumn;
		/// <summary>Column names by table, read once from the database.</summary>
		private readonly Dictionary<string, List<string>> m_columns = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

		public SQLItemGroupModal(SQLArchiveServer database)
		{
			Text = "Create SQL Items - " + database?.UserFriendlyName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(560, 330);
			Icon = Properties.Resources.OpcExpert;

			Label L(string t, int x) { var l = new Label { Text = t, Location = new Point(x, 10), AutoSize = true }; Controls.Add(l); return l; }
			L("Table:", 12);
			L("Item name column:", 196);
			L("Value column:", 380);
			lb_Tables = new ListBox { Location = new Point(12, 30), Size = new Size(170, 250) };
			lb_NameColumn = new ListBox { Location = new Point(196, 30), Size = new Size(170, 250) };
			lb_ValueColumn = new ListBox { Location = new Point(380, 30), Size = new Size(170, 250) };
			lb_Tables.SelectedIndexChanged += (s, e) =>
			{
				lb_NameColumn.Items.Clear();
				lb_ValueColumn.Items.Clear();
				if (sTableName != null && m_columns.TryGetValue(sTableName, out var columns))
				{
					lb_NameColumn.Items.AddRange(columns.ToArray());
					lb_ValueColumn.Items.AddRange(columns.ToArray());
				}
			};
			var btn_Ok = new Button { Text = "OK", Location = new Point(394, 295), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(475, 295), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Ok.Click += (s, e) =>
			{
				if (sTableName == null || sName == null || sValue == null)
				{
					CustomMessageBox.CustomShowDialog("Please choose a table, its item name column and its value column.");
					return;
				}
				DialogResult = DialogResult.OK;
			};
			Controls.AddRange(new Control[] { lb_Tables, lb_NameColumn, lb_ValueColumn, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;

			if (database != null)
			{
				try
				{
					var rows = database.ExecuteReader("SELECT TABLE_NAME, COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS ORDER BY TABLE_NAME, ORDINAL_POSITION", database._SQLConnection);
					foreach (var row in rows.Where(r => r.Count >= 2))
					{
						if (!m_columns.TryGetValue(row[0], out var columns))
							m_columns[row[0]] = columns = new List<string>();
						columns.Add(row[1]);
					}
				}
				catch (Exception ex)
				{
					Debugging.LogTrace.WriteError(ex);
				}
				lb_Tables.Items.AddRange(m_columns.Keys.ToArray());
			}
		}
	}
}
