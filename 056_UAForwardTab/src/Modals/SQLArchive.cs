using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonInterfaces;
using CommonInterfaces.Modals;
using Resources;
using static CommonInterfaces.Interfaces;

namespace OPCExpert
{
	/// <summary>
	/// Database archive dialog (MSSQL, MySQL, MongoDB, SQLite): the operator picks the database
	/// server, database, table, login and table options; OK fills the chosen server's settings
	/// (m_Choosen...Server) and ItemSettings, which the archive setup turns into an archive server
	/// and its items. With bImportOnly only the server, database and login are asked for (SQL item
	/// import). The settings (but not the password) are saved and reloaded by the caller through
	/// XmlSerializer (Settings\Dialogs\SQLArchive*.xml).
	/// </summary>
	public class SQLArchive : Form, IXmlSerializable
	{
		public enum SQLTYPE { MSSQL, MySQL, MongoDB, SQLITE }

		/// <summary>
		/// The database server and options chosen in the dialog.
		/// </summary>
		public class SQLServerChoice
		{
			public Resource Parent { get; set; }
			/// <summary>Server instance, for example "localhost\SQLEXPRESS", or the host name.</summary>
			public string SQLServerName { get; set; }
			public string DatabaseName { get; set; }
			public string TableName { get; set; }
			public string sPort { get; set; }
			/// <summary>SQLite: the database file.</summary>
			public string sFileInformation { get; set; }
			public string Username { get; set; }
			public string Password { get; set; }
			public bool bRealTimeTable { get; set; }
			public bool bHistoricalTable { get; set; } = true;
			public bool bAliasTable { get; set; } = true;
			public bool bHistoricalExcelFriendly { get; set; }
			public TimeChoice ItemTimeChoice { get; set; } = TimeChoice.Milliseconds;
			public bool ItemLocalChoice { get; set; }
			public int ValueColumnSize { get; set; } = 100;
			public bool bReplaceNullValues { get; set; }
			public bool bTimeStampChoiceSource { get; set; } = true;

			/// <summary>Windows (integrated) login when no user name is given.</summary>
			public ServerCredentials GetCredentials()
			{
				return String.IsNullOrEmpty(Username) ? new ServerCredentials() : new ServerCredentials(Username, Password ?? "", false);
			}
		}

		public SQLTYPE sSQLTYPE { get; private set; } = SQLTYPE.MSSQL;
		public ENetwork _EntireNetwork;
		public List<EComputer> _Computers = new List<EComputer>();
		public List<EItem> _Items = new List<EItem>();
		/// <summary>Server instances already in use, offered in the server list.</summary>
		public List<string> SQLServers = new List<string>();
		/// <summary>Archive servers already set up.</summary>
		public List<EServer> PreSQLServers = new List<EServer>();
		public bool bAESourceInput = false;
		public bool bNullValues { get { return cb_NullValues.Checked; } set { cb_NullValues.Checked = value; } }
		public SQLItem.SQLItemSettings ItemSettings = new SQLItem.SQLItemSettings();
		/// <summary>Store and forward file settings, when the operator set them.</summary>
		public CSVArchive CSVSArchiveDialog = null;
		public string DatabaseName { get { return cmb_Database.Text; } }

		public SQLServerChoice m_ChoosenSQLServer;
		public SQLServerChoice m_ChoosenMYSQLServer;
		public SQLServerChoice m_ChoosenMongoDBServer;
		public SQLServerChoice m_ChoosenSQLiteServer;

		private bool bImportOnly = false;
		private ComboBox cmb_Server, cmb_Database, cmb_ItemTime;
		private TextBox tb_Port, tb_Table, tb_File, tb_Username, tb_Password;
		private Label lb_Port, lb_File;
		private CheckBox cb_Windows, cb_RealTime, cb_Historical, cb_Alias, cb_ExcelFriendly, cb_ReplaceNull, cb_SourceTime, cb_LocalTime, cb_NullValues;
		private NumericUpDown num_ColumnSize;
		private GroupBox gb_Tables;
		private Button btn_Browse, btn_Test, btn_StoreForward;

		/// <summary>Used by XmlSerializer; the type comes from the saved settings.</summary>
		public SQLArchive()
		{
			InitializeComponent();
			ApplyType();
		}

		public SQLArchive(SQLTYPE type, bool importOnly)
		{
			sSQLTYPE = type;
			bImportOnly = importOnly;
			InitializeComponent();
			ApplyType();
		}

		private void InitializeComponent()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(470, 520);

			var gb_Server = new GroupBox { Text = "Database Server", Location = new Point(12, 8), Size = new Size(446, 230) };
			int y = 22;
			Label L(Control parent, string text, int top) { var l = new Label { Text = text, Location = new Point(10, top + 3), AutoSize = true }; parent.Controls.Add(l); return l; }
			L(gb_Server, "Server:", y);
			cmb_Server = new ComboBox { Location = new Point(110, y), Width = 320 };
			gb_Server.Controls.Add(cmb_Server); y += 28;
			lb_Port = L(gb_Server, "Port:", y);
			tb_Port = new TextBox { Location = new Point(110, y), Width = 80 };
			gb_Server.Controls.Add(tb_Port); y += 28;
			lb_File = L(gb_Server, "Database file:", y);
			tb_File = new TextBox { Location = new Point(110, y), Width = 280 };
			btn_Browse = new Button { Text = "...", Location = new Point(396, y - 1), Size = new Size(34, 23) };
			btn_Browse.Click += btn_Browse_Click;
			gb_Server.Controls.Add(tb_File); gb_Server.Controls.Add(btn_Browse); y += 28;
			L(gb_Server, "Database:", y);
			cmb_Database = new ComboBox { Location = new Point(110, y), Width = 320, Text = "OPCExpert" };
			gb_Server.Controls.Add(cmb_Database); y += 28;
			cb_Windows = new CheckBox { Text = "Windows authentication", Location = new Point(110, y), AutoSize = true, Checked = true };
			cb_Windows.CheckedChanged += (s, e) => { tb_Username.Enabled = tb_Password.Enabled = !cb_Windows.Checked; };
			gb_Server.Controls.Add(cb_Windows); y += 26;
			L(gb_Server, "User name:", y);
			tb_Username = new TextBox { Location = new Point(110, y), Width = 200, Enabled = false };
			gb_Server.Controls.Add(tb_Username); y += 28;
			L(gb_Server, "Password:", y);
			tb_Password = new TextBox { Location = new Point(110, y), Width = 200, UseSystemPasswordChar = true, Enabled = false };
			btn_Test = new Button { Text = "Test Connection", Location = new Point(320, y - 1), Size = new Size(110, 23) };
			btn_Test.Click += btn_Test_Click;
			gb_Server.Controls.Add(tb_Password); gb_Server.Controls.Add(btn_Test);

			gb_Tables = new GroupBox { Text = "Archive", Location = new Point(12, 244), Size = new Size(446, 232) };
			y = 22;
			L(gb_Tables, "Table name:", y);
			tb_Table = new TextBox { Location = new Point(110, y), Width = 200, Text = "History" };
			gb_Tables.Controls.Add(tb_Table); y += 28;
			CheckBox C(string text, int x, bool check) { var c = new CheckBox { Text = text, Location = new Point(x, y), AutoSize = true, Checked = check }; gb_Tables.Controls.Add(c); return c; }
			cb_Historical = C("Historical table", 10, true);
			cb_ExcelFriendly = C("Excel friendly (one column per item)", 200, false); y += 24;
			cb_RealTime = C("Real-time table", 10, false);
			cb_Alias = C("Item (alias) table", 200, true); y += 24;
			cb_ReplaceNull = C("Replace null values", 10, false);
			cb_NullValues = C("Record values when they don't change", 200, false); y += 24;
			cb_SourceTime = C("Source timestamp", 10, true);
			cb_LocalTime = C("Local time (not UTC)", 200, false); y += 28;
			L(gb_Tables, "Time precision:", y);
			cmb_ItemTime = new ComboBox { Location = new Point(110, y), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
			cmb_ItemTime.Items.AddRange(Enum.GetNames(typeof(TimeChoice)));
			cmb_ItemTime.SelectedItem = TimeChoice.Milliseconds.ToString();
			gb_Tables.Controls.Add(cmb_ItemTime);
			var lb_Size = new Label { Text = "Value column size:", Location = new Point(245, y + 3), AutoSize = true };
			num_ColumnSize = new NumericUpDown { Location = new Point(360, y), Width = 70, Minimum = 1, Maximum = 8000, Value = 100 };
			gb_Tables.Controls.Add(lb_Size); gb_Tables.Controls.Add(num_ColumnSize); y += 32;
			btn_StoreForward = new Button { Text = "Store and forward file settings...", Location = new Point(10, y), Size = new Size(210, 25) };
			btn_StoreForward.Click += btn_StoreForward_Click;
			gb_Tables.Controls.Add(btn_StoreForward);

			var btn_Ok = new Button { Text = "OK", Location = new Point(302, 486), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(383, 486), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Ok.Click += btn_Ok_Click;
			Controls.AddRange(new Control[] { gb_Server, gb_Tables, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
			Load += (s, e) =>
			{
				foreach (var server in SQLServers)
					if (!cmb_Server.Items.Contains(server))
						cmb_Server.Items.Add(server);
				if (String.IsNullOrEmpty(cmb_Server.Text) && sSQLTYPE != SQLTYPE.SQLITE)
					cmb_Server.Text = sSQLTYPE == SQLTYPE.MSSQL ? "localhost\\SQLEXPRESS" : "localhost";
			};
		}

		/// <summary>Shows the fields the database type uses.</summary>
		private void ApplyType()
		{
			Text = (bImportOnly ? "SQL Item Import - " : "Archive to ") + sSQLTYPE.ToString();
			bool sqlite = sSQLTYPE == SQLTYPE.SQLITE;
			lb_Port.Visible = tb_Port.Visible = sSQLTYPE == SQLTYPE.MySQL || sSQLTYPE == SQLTYPE.MongoDB;
			lb_File.Visible = tb_File.Visible = btn_Browse.Visible = sqlite;
			cmb_Server.Enabled = !sqlite;
			cb_Windows.Enabled = sSQLTYPE == SQLTYPE.MSSQL;
			if (sSQLTYPE != SQLTYPE.MSSQL)
				cb_Windows.Checked = false;
			if (String.IsNullOrEmpty(tb_Port.Text))
				tb_Port.Text = sSQLTYPE == SQLTYPE.MongoDB ? "27017" : "3306";
			btn_Test.Enabled = sSQLTYPE == SQLTYPE.MSSQL;
			gb_Tables.Visible = !bImportOnly;
			ClientSize = new Size(470, bImportOnly ? 280 : 520);
			foreach (var b in Controls.OfType<Button>())
				b.Top = ClientSize.Height - 34;
		}

		/// <summary>
		/// The connection string of the server and login entered (MSSQL form, without the database,
		/// which the callers name separately).
		/// </summary>
		public string SetConnectionString()
		{
			string s = "Server=" + cmb_Server.Text + ";";
			if (sSQLTYPE == SQLTYPE.MySQL)
				s += "Port=" + tb_Port.Text + ";";
			if (cb_Windows.Checked)
				s += "Integrated Security=True;";
			else
				s += "User Id=" + tb_Username.Text + ";Password=" + tb_Password.Text + ";";
			return s;
		}

		private void btn_Test_Click(object sender, EventArgs e)
		{
			string sError = "";
			bool bReturn = false, bFoundError = false;
			Cursor = Cursors.WaitCursor;
			SQLArchiveServer.CheckSqlConnection(tb_Port.Text, cmb_Server.Text, SetConnectionString(), ref sError, ref bReturn, ref bFoundError);
			Cursor = Cursors.Default;
			if (bReturn)
			{
				bool bFoundDatabase = false;
				SQLArchiveServer.CheckSqlDatabase(SetConnectionString(), cmb_Database.Text, ref bFoundDatabase);
				CustomMessageBox.CustomShowDialog("Connected to " + cmb_Server.Text + "." + Environment.NewLine +
					"Database \"" + cmb_Database.Text + "\" " + (bFoundDatabase ? "exists." : "will be created."));
			}
			else
				CustomMessageBox.CustomShowDialog("Could not connect to " + cmb_Server.Text + ":" + Environment.NewLine + sError);
		}

		private void btn_Browse_Click(object sender, EventArgs e)
		{
			using (var dlg = new SaveFileDialog { Filter = "SQLite database (*.db;*.sqlite)|*.db;*.sqlite|All files (*.*)|*.*", OverwritePrompt = false, FileName = tb_File.Text })
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					tb_File.Text = dlg.FileName;
					if (String.IsNullOrEmpty(cmb_Database.Text))
						cmb_Database.Text = Path.GetFileNameWithoutExtension(dlg.FileName);
				}
			}
		}

		private void btn_StoreForward_Click(object sender, EventArgs e)
		{
			var csv = CSVSArchiveDialog ?? new CSVArchive { CSVFilename = "History" };
			csv.Items = _Items;
			if (csv.ShowDialog(this) == DialogResult.OK)
				CSVSArchiveDialog = csv;
		}

		private void btn_Ok_Click(object sender, EventArgs e)
		{
			string host = sSQLTYPE == SQLTYPE.SQLITE ? Environment.MachineName : cmb_Server.Text.Split('\\', ',', ':')[0];
			if (sSQLTYPE == SQLTYPE.SQLITE ? String.IsNullOrEmpty(tb_File.Text) : String.IsNullOrEmpty(cmb_Server.Text))
			{
				CustomMessageBox.CustomShowDialog(sSQLTYPE == SQLTYPE.SQLITE ? "Please choose the database file." : "Please enter the database server.");
				return;
			}
			if (String.IsNullOrEmpty(cmb_Database.Text) || (!bImportOnly && String.IsNullOrEmpty(tb_Table.Text)))
			{
				CustomMessageBox.CustomShowDialog("Please enter the database and table names.");
				return;
			}
			if ((sSQLTYPE == SQLTYPE.MySQL || sSQLTYPE == SQLTYPE.MongoDB) && !int.TryParse(tb_Port.Text, out _))
			{
				CustomMessageBox.CustomShowDialog("Please enter a valid port number.");
				return;
			}

			// The archive belongs to the computer of that name in the tree, when there is one.
			EComputer parent = _Computers.FirstOrDefault(c => String.Equals(c.UserFriendlyName, host, StringComparison.OrdinalIgnoreCase)
				|| String.Equals(c.BrowsePath, host, StringComparison.OrdinalIgnoreCase));
			if (parent == null && (host == "." || host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)))
				parent = _Computers.FirstOrDefault(c => c.BrowsePath.Equals("localhost", StringComparison.OrdinalIgnoreCase) || c.BrowsePath.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase));
			if (parent == null)
				parent = new EComputer(_EntireNetwork, host);

			TimeChoice timechoice = (TimeChoice)Enum.Parse(typeof(TimeChoice), cmb_ItemTime.SelectedItem?.ToString() ?? TimeChoice.Milliseconds.ToString());
			var choice = new SQLServerChoice
			{
				Parent = parent,
				SQLServerName = sSQLTYPE == SQLTYPE.SQLITE ? host : cmb_Server.Text,
				DatabaseName = cmb_Database.Text,
				TableName = tb_Table.Text,
				sPort = tb_Port.Text,
				sFileInformation = tb_File.Text,
				Username = cb_Windows.Checked ? null : tb_Username.Text,
				Password = cb_Windows.Checked ? null : tb_Password.Text,
				bRealTimeTable = cb_RealTime.Checked,
				bHistoricalTable = cb_Historical.Checked,
				bAliasTable = cb_Alias.Checked,
				bHistoricalExcelFriendly = cb_ExcelFriendly.Checked,
				ItemTimeChoice = timechoice,
				ItemLocalChoice = cb_LocalTime.Checked,
				ValueColumnSize = (int)num_ColumnSize.Value,
				bReplaceNullValues = cb_ReplaceNull.Checked,
				bTimeStampChoiceSource = cb_SourceTime.Checked
			};
			switch (sSQLTYPE)
			{
				case SQLTYPE.MSSQL: m_ChoosenSQLServer = choice; break;
				case SQLTYPE.MySQL: m_ChoosenMYSQLServer = choice; break;
				case SQLTYPE.MongoDB: m_ChoosenMongoDBServer = choice; break;
				case SQLTYPE.SQLITE: m_ChoosenSQLiteServer = choice; break;
			}

			// Items read their time the same way the archive writes it.
			ItemSettings = new SQLItem.SQLItemSettings { DatabaseAlias = choice.DatabaseName, ConnectionString = SetConnectionString(), SetatTime = DateTime.Now };
			ItemSettings.SetOptions(choice.bTimeStampChoiceSource ? SQLItem.SQLItemSettings.TimeChoice.ItemTime : SQLItem.SQLItemSettings.TimeChoice.QueryTime,
				choice.ItemLocalChoice, choice.ValueColumnSize, choice.TableName);
			DialogResult = DialogResult.OK;
		}

		#region IXmlSerializable (dialog settings, without the password)
		public XmlSchema GetSchema() { return null; }

		public void ReadXml(XmlReader reader)
		{
			if (Enum.TryParse(reader.GetAttribute("Type"), out SQLTYPE type))
				sSQLTYPE = type;
			cmb_Server.Text = reader.GetAttribute("Server") ?? "";
			tb_Port.Text = reader.GetAttribute("Port") ?? "";
			tb_File.Text = reader.GetAttribute("File") ?? "";
			cmb_Database.Text = reader.GetAttribute("Database") ?? "";
			tb_Table.Text = reader.GetAttribute("Table") ?? "";
			tb_Username.Text = reader.GetAttribute("Username") ?? "";
			bool B(string name, bool def) { return bool.TryParse(reader.GetAttribute(name), out bool b) ? b : def; }
			cb_Windows.Checked = B("WindowsAuthentication", sSQLTYPE == SQLTYPE.MSSQL);
			cb_RealTime.Checked = B("RealTimeTable", false);
			cb_Historical.Checked = B("HistoricalTable", true);
			cb_Alias.Checked = B("AliasTable", true);
			cb_ExcelFriendly.Checked = B("HistoricalExcelFriendly", false);
			cb_ReplaceNull.Checked = B("ReplaceNullValues", false);
			cb_NullValues.Checked = B("NullValues", false);
			cb_SourceTime.Checked = B("TimeStampChoiceSource", true);
			cb_LocalTime.Checked = B("ItemLocalChoice", false);
			if (Enum.TryParse(reader.GetAttribute("ItemTimeChoice"), out TimeChoice tc))
				cmb_ItemTime.SelectedItem = tc.ToString();
			if (int.TryParse(reader.GetAttribute("ValueColumnSize"), out int size) && size >= num_ColumnSize.Minimum && size <= num_ColumnSize.Maximum)
				num_ColumnSize.Value = size;
			reader.Skip();
			ApplyType();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Type", sSQLTYPE.ToString());
			writer.WriteAttributeString("Server", cmb_Server.Text);
			writer.WriteAttributeString("Port", tb_Port.Text);
			writer.WriteAttributeString("File", tb_File.Text);
			writer.WriteAttributeString("Database", cmb_Database.Text);
			writer.WriteAttributeString("Table", tb_Table.Text);
			writer.WriteAttributeString("Username", tb_Username.Text);
			writer.WriteAttributeString("WindowsAuthentication", cb_Windows.Checked.ToString());
			writer.WriteAttributeString("RealTimeTable", cb_RealTime.Checked.ToString());
			writer.WriteAttributeString("HistoricalTable", cb_Historical.Checked.ToString());
			writer.WriteAttributeString("AliasTable", cb_Alias.Checked.ToString());
			writer.WriteAttributeString("HistoricalExcelFriendly", cb_ExcelFriendly.Checked.ToString());
			writer.WriteAttributeString("ReplaceNullValues", cb_ReplaceNull.Checked.ToString());
			writer.WriteAttributeString("NullValues", cb_NullValues.Checked.ToString());
			writer.WriteAttributeString("TimeStampChoiceSource", cb_SourceTime.Checked.ToString());
			writer.WriteAttributeString("ItemLocalChoice", cb_LocalTime.Checked.ToString());
			writer.WriteAttributeString("ItemTimeChoice", cmb_ItemTime.SelectedItem?.ToString() ?? "");
			writer.WriteAttributeString("ValueColumnSize", num_ColumnSize.Value.ToString());
		}
		#endregion
	}
}
