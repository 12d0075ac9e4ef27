using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Resources;
using static CommonInterfaces.Interfaces;

namespace OPCExpert
{
	/// <summary>
	/// CSV/Excel/XML/JSON file archive dialog: file name and folder, output format and columns,
	/// when new files are started, timestamps and limits. The settings stay in the public members
	/// below (set by the caller before ShowDialog, read by CreateCsvArchive after OK); the controls
	/// show them on Load and write them back on OK. DisplayExample shows the first lines the
	/// archive would write for the selected items.
	/// </summary>
	public class CSVArchive : Form
	{
		#region Settings read by the archive setup
		public List<EItem> Items { get; set; } = new List<EItem>();
		public string CSVFilename { get; set; } = "History";
		public bool CSVMoveFile { get; set; } = false;
		public string CSVMoveLocation { get; set; } = "";

		public bool bExcelFormat { get; set; } = false;
		public bool bXMLFormat { get; set; } = false;
		public bool bJSONFormat { get; set; } = false;
		public bool bOneRowForAllItems { get; set; } = true;
		public string sSeperator { get; set; } = ",";
		public List<string> HeaderFormatList { get; set; } = new List<string> { "Timestamp", "Name", "Value", "Quality", "MessageID" };

		public bool bAliasBrowsePath { get; set; } = false;
		public bool bAliasUserfriendlyName { get; set; } = true;

		public TimeChoice ItemTimeChoice { get; set; } = TimeChoice.Milliseconds;
		public TimeChoice FileTimeChoice { get; set; } = TimeChoice.Seconds;
		public bool CSVItemTimeLocal { get; set; } = true;
		public bool CSVFileNameTimeLocal { get; set; } = true;
		public bool bGroupTimeStamp { get; set; } = false;
		/// <summary>True records on change; false samples (polls) the values.</summary>
		public bool CSVAsynchronous { get; set; } = true;
		public string CustomFileNameFormula { get; set; } = "";
		public string CustomTimeStampFormula { get; set; } = "";

		public bool CSVCreateNewFile { get; set; } = false;
		public bool CSVCreateTimeFrameLimit { get; set; } = false;
		public bool CSVCreateMaxSizeLimit { get; set; } = false;
		public bool CSVUsingItemFiles { get; set; } = false;
		public bool MultipleFileNamesCounter { get; set; } = false;
		public bool ChangeFileName { get; set; } = false;

		/// <summary>"minute", "hour", "day", "week" or "monthly".</summary>
		public string CSVhourdayweekmonth { get; set; } = "day";
		/// <summary>1 = Sunday … 7 = Saturday (week), or the day of the month + 1 (monthly).</summary>
		public int CSVStartDay { get; set; } = 1;
		public int CSVHour { get; set; } = 0;
		public int CSVMinute { get; set; } = 0;
		public bool CSVSpecifiedTime { get; set; } = false;
		public bool CSVDayChoice { get; set; } = true;
		public bool CSVDayofWeekChoice { get; set; } = false;
		public bool CSVDaySpecificChoice { get; set; } = false;
		public string CSVDayoftheWeekChoice { get; set; } = "Sunday";
		public int CSVTimeFrameLength { get; set; } = 60;
		/// <summary>Megabytes.</summary>
		public int CSVSizeLimitSize { get; set; } = 5;

		public bool bArchiveTotalLimit { get; set; } = false;
		public int iArchiveTotalLimitValue { get; set; } = 1000;
		public bool bArchiveTotalLimitBuffer { get; set; } = false;
		public bool bArchiveTotalLimitLines { get; set; } = false;
		public int iArchiveTotalLimitLinesValue { get; set; } = 100000;

		public bool bNoValueDisplayOther { get; set; } = false;
		public string NoValueDisplayOther { get; set; } = "";
		public string LanguageFormat { get; set; } = CultureInfo.CurrentCulture.Name;
		public bool bQualityDisplayOther { get; set; } = false;
		public string QualityDisplayOther { get; set; } = "";
		public bool RecordExpertDisconnections { get; set; } = true;
		#endregion

		private TextBox tb_FileName, tb_Folder, tb_Separator, tb_Columns, tb_FileFormula, tb_TimeFormula, tb_NoValue, tb_Quality, tb_Example;
		private CheckBox cb_Move, cb_OneRow, cb_ItemLocal, cb_FileLocal, cb_GroupTime, cb_Sample, cb_Counter, cb_SameName,
			cb_TotalLimit, cb_TotalBuffer, cb_TotalLines, cb_NoValue, cb_Quality, cb_Disconnections;
		private RadioButton rb_Csv, rb_Excel, rb_Xml, rb_Json, rb_NameInteger, rb_NameFriendly, rb_NamePath,
			rb_Append, rb_NewEveryTime, rb_TimeFrame, rb_Size, rb_ItemFiles;
		private ComboBox cmb_ItemTime, cmb_FileTime, cmb_Period, cmb_DayOfWeek, cmb_Language;
		private NumericUpDown num_Hour, num_Minute, num_Day, num_TimeFrame, num_Size, num_TotalLimit, num_TotalLines;

		/// <summary>Set while the settings are put into the controls, so their change handlers don't read them back half set.</summary>
		private bool m_showing;

		public CSVArchive()
		{
			InitializeComponent();
			Load += (s, e) => { ShowSettings(); DisplayExample(); };
		}

		private void InitializeComponent()
		{
			Text = "CSV Archive";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(560, 560);

			var tabs = new TabControl { Location = new Point(8, 8), Size = new Size(544, 360) };
			var tp_File = new TabPage("File");
			var tp_Create = new TabPage("New Files");
			var tp_Time = new TabPage("Time");
			var tp_Limits = new TabPage("Limits");
			tabs.TabPages.AddRange(new[] { tp_File, tp_Create, tp_Time, tp_Limits });

			Label L(Control p, string t, int x, int y) { var l = new Label { Text = t, Location = new Point(x, y + 3), AutoSize = true }; p.Controls.Add(l); return l; }
			T Add<T>(Control p, T c) where T : Control { p.Controls.Add(c); return c; }
			CheckBox C(Control p, string t, int x, int y) => Add(p, new CheckBox { Text = t, Location = new Point(x, y), AutoSize = true });
			RadioButton R(Control p, string t, int x, int y) => Add(p, new RadioButton { Text = t, Location = new Point(x, y), AutoSize = true });
			NumericUpDown N(Control p, int x, int y, int min, int max) => Add(p, new NumericUpDown { Location = new Point(x, y), Width = 70, Minimum = min, Maximum = max });
			ComboBox D(Control p, int x, int y, int w, params string[] items) { var c = Add(p, new ComboBox { Location = new Point(x, y), Width = w, DropDownStyle = ComboBoxStyle.DropDownList }); c.Items.AddRange(items); return c; }

			// File
			L(tp_File, "File name:", 10, 12);
			tb_FileName = Add(tp_File, new TextBox { Location = new Point(120, 12), Width = 300 });
			cb_Move = C(tp_File, "Folder:", 10, 40);
			tb_Folder = Add(tp_File, new TextBox { Location = new Point(120, 40), Width = 300 });
			var btn_Folder = Add(tp_File, new Button { Text = "...", Location = new Point(426, 39), Size = new Size(34, 23) });
			btn_Folder.Click += (s, e) =>
			{
				using (var dlg = new FolderBrowserDialog { SelectedPath = tb_Folder.Text })
					if (dlg.ShowDialog(this) == DialogResult.OK) { tb_Folder.Text = dlg.SelectedPath; cb_Move.Checked = true; }
			};
			var gb_Format = Add(tp_File, new GroupBox { Text = "Format", Location = new Point(10, 70), Size = new Size(250, 120) });
			rb_Csv = R(gb_Format, "CSV", 10, 20);
			rb_Excel = R(gb_Format, "Excel friendly CSV", 10, 44);
			rb_Xml = R(gb_Format, "XML", 160, 20);
			rb_Json = R(gb_Format, "JSON", 160, 44);
			cb_OneRow = C(gb_Format, "One row for all items", 28, 70);
			var gb_Name = Add(tp_File, new GroupBox { Text = "Item name", Location = new Point(270, 70), Size = new Size(255, 120) });
			rb_NameFriendly = R(gb_Name, "Name (alias)", 10, 20);
			rb_NamePath = R(gb_Name, "Browse path", 10, 44);
			rb_NameInteger = R(gb_Name, "Number", 10, 68);
			L(tp_File, "Separator:", 10, 200);
			tb_Separator = Add(tp_File, new TextBox { Location = new Point(120, 200), Width = 40 });
			L(tp_File, "Columns:", 10, 228);
			tb_Columns = Add(tp_File, new TextBox { Location = new Point(120, 228), Width = 400 });
			L(tp_File, "File name formula:", 10, 256);
			tb_FileFormula = Add(tp_File, new TextBox { Location = new Point(120, 256), Width = 400 });
			L(tp_File, "Timestamp formula:", 10, 284);
			tb_TimeFormula = Add(tp_File, new TextBox { Location = new Point(120, 284), Width = 400 });

			// New files
			rb_Append = R(tp_Create, "Append to one file", 10, 12);
			rb_NewEveryTime = R(tp_Create, "New file every time the archive starts", 10, 36);
			rb_TimeFrame = R(tp_Create, "New file every", 10, 60);
			cmb_Period = D(tp_Create, 130, 59, 90, "minute", "hour", "day", "week", "monthly");
			L(tp_Create, "at", 230, 60);
			num_Hour = N(tp_Create, 250, 59, 0, 23);
			L(tp_Create, ":", 322, 60);
			num_Minute = N(tp_Create, 332, 59, 0, 59);
			L(tp_Create, "Day of week:", 30, 90);
			cmb_DayOfWeek = D(tp_Create, 130, 89, 110, Enum.GetNames(typeof(DayOfWeek)));
			L(tp_Create, "Day of month:", 250, 90);
			num_Day = N(tp_Create, 340, 89, 1, 31);
			L(tp_Create, "Time frame (minutes):", 30, 118);
			num_TimeFrame = N(tp_Create, 170, 117, 1, 525600);
			rb_Size = R(tp_Create, "New file when it reaches (MB)", 10, 148);
			num_Size = N(tp_Create, 220, 147, 1, 100000);
			rb_ItemFiles = R(tp_Create, "One file per item (search the item's file)", 10, 176);
			cb_Counter = C(tp_Create, "Number the file names (counter)", 10, 210);
			cb_SameName = C(tp_Create, "Keep the same file name", 10, 234);

			// Time
			L(tp_Time, "Item time precision:", 10, 12);
			cmb_ItemTime = D(tp_Time, 150, 12, 120, Enum.GetNames(typeof(TimeChoice)));
			L(tp_Time, "File time precision:", 10, 42);
			cmb_FileTime = D(tp_Time, 150, 42, 120, Enum.GetNames(typeof(TimeChoice)));
			cb_ItemLocal = C(tp_Time, "Item timestamps in local time (not UTC)", 10, 76);
			cb_FileLocal = C(tp_Time, "Local time in file names", 10, 100);
			cb_GroupTime = C(tp_Time, "Use the group update time", 10, 124);
			cb_Sample = C(tp_Time, "Sample (poll) values instead of recording changes", 10, 148);
			cb_Disconnections = C(tp_Time, "Record disconnections", 10, 172);

			// Limits
			cb_TotalLimit = C(tp_Limits, "Limit the archive total size (MB):", 10, 12);
			num_TotalLimit = N(tp_Limits, 260, 11, 1, int.MaxValue);
			cb_TotalBuffer = C(tp_Limits, "Buffer while over the limit", 30, 36);
			cb_TotalLines = C(tp_Limits, "Limit the lines per file:", 10, 64);
			num_TotalLines = N(tp_Limits, 260, 63, 1, int.MaxValue);
			num_TotalLines.Width = num_TotalLimit.Width = 100;
			cb_NoValue = C(tp_Limits, "Write for no value:", 10, 100);
			tb_NoValue = Add(tp_Limits, new TextBox { Location = new Point(260, 99), Width = 150 });
			cb_Quality = C(tp_Limits, "Write for bad quality:", 10, 128);
			tb_Quality = Add(tp_Limits, new TextBox { Location = new Point(260, 127), Width = 150 });
			L(tp_Limits, "Number format (language):", 10, 158);
			cmb_Language = Add(tp_Limits, new ComboBox { Location = new Point(260, 157), Width = 150 });
			cmb_Language.Items.AddRange(CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(c => (object)c.Name).OrderBy(n => n).ToArray());

			L(this, "Example:", 10, 372);
			tb_Example = Add(this, new TextBox { Location = new Point(10, 392), Size = new Size(540, 124), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 8.25f) });
			var btn_Ok = Add(this, new Button { Text = "OK", Location = new Point(394, 526), Size = new Size(75, 25) });
			var btn_Cancel = Add(this, new Button { Text = "Cancel", Location = new Point(475, 526), Size = new Size(75, 25), DialogResult = DialogResult.Cancel });
			btn_Ok.Click += btn_Ok_Click;
			Controls.Add(tabs);
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;

			// The example follows the format choices as they change.
			foreach (var rb in new[] { rb_Csv, rb_Excel, rb_Xml, rb_Json, rb_NameFriendly, rb_NamePath, rb_NameInteger })
				rb.CheckedChanged += (s, e) => { if (Visible && !m_showing) { ReadSettings(); DisplayExample(); } };
			tb_Separator.TextChanged += (s, e) => { if (Visible && !m_showing) { ReadSettings(); DisplayExample(); } };
			cb_OneRow.CheckedChanged += (s, e) => { if (Visible && !m_showing) { ReadSettings(); DisplayExample(); } };
		}

		/// <summary>Puts the settings into the controls.</summary>
		private void ShowSettings()
		{
			m_showing = true;
			tb_FileName.Text = CSVFilename;
			cb_Move.Checked = CSVMoveFile;
			tb_Folder.Text = CSVMoveLocation;
			rb_Excel.Checked = bExcelFormat;
			rb_Xml.Checked = bXMLFormat && !bExcelFormat;
			rb_Json.Checked = bJSONFormat && !bExcelFormat && !bXMLFormat;
			rb_Csv.Checked = !(rb_Excel.Checked || rb_Xml.Checked || rb_Json.Checked);
			cb_OneRow.Checked = bOneRowForAllItems;
			tb_Separator.Text = sSeperator;
			tb_Columns.Text = String.Join(sSeperator, HeaderFormatList);
			rb_NamePath.Checked = bAliasBrowsePath;
			rb_NameFriendly.Checked = !bAliasBrowsePath && bAliasUserfriendlyName;
			rb_NameInteger.Checked = !bAliasBrowsePath && !bAliasUserfriendlyName;
			tb_FileFormula.Text = CustomFileNameFormula;
			tb_TimeFormula.Text = CustomTimeStampFormula;

			rb_NewEveryTime.Checked = CSVCreateNewFile;
			rb_TimeFrame.Checked = !CSVCreateNewFile && CSVCreateTimeFrameLimit;
			rb_Size.Checked = !CSVCreateNewFile && !CSVCreateTimeFrameLimit && CSVCreateMaxSizeLimit;
			rb_ItemFiles.Checked = !CSVCreateNewFile && !CSVCreateTimeFrameLimit && !CSVCreateMaxSizeLimit && CSVUsingItemFiles;
			rb_Append.Checked = !(rb_NewEveryTime.Checked || rb_TimeFrame.Checked || rb_Size.Checked || rb_ItemFiles.Checked);
			cmb_Period.SelectedItem = cmb_Period.Items.Contains(CSVhourdayweekmonth) ? CSVhourdayweekmonth : "day";
			num_Hour.Value = Math.Max(0, Math.Min(23, CSVHour));
			num_Minute.Value = Math.Max(0, Math.Min(59, CSVMinute));
			cmb_DayOfWeek.SelectedItem = cmb_DayOfWeek.Items.Contains(CSVDayoftheWeekChoice) ? CSVDayoftheWeekChoice : DayOfWeek.Sunday.ToString();
			num_Day.Value = Math.Max(1, Math.Min(31, CSVStartDay - 1));
			num_TimeFrame.Value = Math.Max(1, CSVTimeFrameLength);
			num_Size.Value = Math.Max(1, CSVSizeLimitSize);
			cb_Counter.Checked = MultipleFileNamesCounter;
			cb_SameName.Checked = ChangeFileName;

			cmb_ItemTime.SelectedItem = ItemTimeChoice.ToString();
			cmb_FileTime.SelectedItem = FileTimeChoice.ToString();
			cb_ItemLocal.Checked = CSVItemTimeLocal;
			cb_FileLocal.Checked = CSVFileNameTimeLocal;
			cb_GroupTime.Checked = bGroupTimeStamp;
			cb_Sample.Checked = !CSVAsynchronous;
			cb_Disconnections.Checked = RecordExpertDisconnections;

			cb_TotalLimit.Checked = bArchiveTotalLimit;
			num_TotalLimit.Value = Math.Max(1, iArchiveTotalLimitValue);
			cb_TotalBuffer.Checked = bArchiveTotalLimitBuffer;
			cb_TotalLines.Checked = bArchiveTotalLimitLines;
			num_TotalLines.Value = Math.Max(1, iArchiveTotalLimitLinesValue);
			cb_NoValue.Checked = bNoValueDisplayOther;
			tb_NoValue.Text = NoValueDisplayOther;
			cb_Quality.Checked = bQualityDisplayOther;
			tb_Quality.Text = QualityDisplayOther;
			cmb_Language.Text = LanguageFormat;
			m_showing = false;
		}

		/// <summary>Takes the settings from the controls.</summary>
		private void ReadSettings()
		{
			CSVFilename = tb_FileName.Text.Trim();
			CSVMoveFile = cb_Move.Checked && !String.IsNullOrWhiteSpace(tb_Folder.Text);
			CSVMoveLocation = tb_Folder.Text.TrimEnd('\\', '/');
			bExcelFormat = rb_Excel.Checked;
			bXMLFormat = rb_Xml.Checked;
			bJSONFormat = rb_Json.Checked;
			bOneRowForAllItems = cb_OneRow.Checked;
			sSeperator = String.IsNullOrEmpty(tb_Separator.Text) ? "," : tb_Separator.Text;
			HeaderFormatList = tb_Columns.Text.Split(new[] { sSeperator }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
			bAliasBrowsePath = rb_NamePath.Checked;
			bAliasUserfriendlyName = rb_NameFriendly.Checked;
			CustomFileNameFormula = tb_FileFormula.Text;
			CustomTimeStampFormula = tb_TimeFormula.Text;

			CSVCreateNewFile = rb_NewEveryTime.Checked;
			CSVCreateTimeFrameLimit = rb_TimeFrame.Checked;
			CSVCreateMaxSizeLimit = rb_Size.Checked;
			CSVUsingItemFiles = rb_ItemFiles.Checked;
			CSVhourdayweekmonth = cmb_Period.SelectedItem?.ToString() ?? "day";
			CSVHour = (int)num_Hour.Value;
			CSVMinute = (int)num_Minute.Value;
			CSVDayoftheWeekChoice = cmb_DayOfWeek.SelectedItem?.ToString() ?? DayOfWeek.Sunday.ToString();
			CSVDayofWeekChoice = CSVhourdayweekmonth == "week";
			CSVDaySpecificChoice = CSVhourdayweekmonth == "monthly";
			CSVDayChoice = CSVhourdayweekmonth == "day";
			CSVSpecifiedTime = CSVhourdayweekmonth != "minute";
			// The archive counts Sunday as 1 (week); the monthly roll-over uses the day + 1.
			CSVStartDay = CSVDayofWeekChoice ? (int)Enum.Parse(typeof(DayOfWeek), CSVDayoftheWeekChoice) + 1 : (int)num_Day.Value + 1;
			CSVTimeFrameLength = (int)num_TimeFrame.Value;
			CSVSizeLimitSize = (int)num_Size.Value;
			MultipleFileNamesCounter = cb_Counter.Checked;
			ChangeFileName = cb_SameName.Checked;

			ItemTimeChoice = (TimeChoice)Enum.Parse(typeof(TimeChoice), cmb_ItemTime.SelectedItem?.ToString() ?? "Milliseconds");
			FileTimeChoice = (TimeChoice)Enum.Parse(typeof(TimeChoice), cmb_FileTime.SelectedItem?.ToString() ?? "Seconds");
			CSVItemTimeLocal = cb_ItemLocal.Checked;
			CSVFileNameTimeLocal = cb_FileLocal.Checked;
			bGroupTimeStamp = cb_GroupTime.Checked;
			CSVAsynchronous = !cb_Sample.Checked;
			RecordExpertDisconnections = cb_Disconnections.Checked;

			bArchiveTotalLimit = cb_TotalLimit.Checked;
			iArchiveTotalLimitValue = (int)num_TotalLimit.Value;
			bArchiveTotalLimitBuffer = cb_TotalBuffer.Checked;
			bArchiveTotalLimitLines = cb_TotalLines.Checked;
			iArchiveTotalLimitLinesValue = (int)num_TotalLines.Value;
			bNoValueDisplayOther = cb_NoValue.Checked;
			NoValueDisplayOther = tb_NoValue.Text;
			bQualityDisplayOther = cb_Quality.Checked;
			QualityDisplayOther = tb_Quality.Text;
			LanguageFormat = cmb_Language.Text;
		}

		private void btn_Ok_Click(object sender, EventArgs e)
		{
			if (String.IsNullOrWhiteSpace(tb_FileName.Text) || tb_FileName.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
			{
				CustomMessageBox.CustomShowDialog("Please enter a valid file name.");
				return;
			}
			if (cb_Move.Checked && !System.IO.Directory.Exists(tb_Folder.Text))
			{
				CustomMessageBox.CustomShowDialog("The folder \"" + tb_Folder.Text + "\" does not exist.");
				return;
			}
			ReadSettings();
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Shows the header and one line per item (at most five) as the archive would write them
		/// with the current settings.
		/// </summary>
		public void DisplayExample()
		{
			var sb = new StringBuilder();
			var items = (Items ?? new List<EItem>()).Take(5).ToList();
			string time = (CSVItemTimeLocal ? DateTime.Now : DateTime.UtcNow).ToString(ItemTimeChoice == TimeChoice.Seconds ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff");
			string Name(EItem item, int index) => bAliasBrowsePath ? item.BrowsePath : bAliasUserfriendlyName ? (item.Alias ?? item.UserFriendlyName) : index.ToString();
			string Value(EItem item) => item.Properties?.Value?.ToString() ?? (bNoValueDisplayOther ? NoValueDisplayOther : "");
			if (bXMLFormat)
			{
				sb.AppendLine("<Archive>");
				for (int i = 0; i < items.Count; i++)
					sb.AppendLine($"  <Item Name=\"{Name(items[i], i)}\" Value=\"{Value(items[i])}\" Timestamp=\"{time}\" MessageID=\"{i}\" />");
				sb.AppendLine("</Archive>");
			}
			else if (bJSONFormat)
			{
				for (int i = 0; i < items.Count; i++)
					sb.AppendLine($"{{\"Name\":\"{Name(items[i], i)}\",\"Value\":\"{Value(items[i])}\",\"Timestamp\":\"{time}\",\"MessageID\":{i}}}");
			}
			else if (bExcelFormat && bOneRowForAllItems)
			{
				sb.AppendLine(String.Join(sSeperator, new[] { "Timestamp" }.Concat(items.Select((it, i) => Name(it, i)))));
				sb.AppendLine(String.Join(sSeperator, new[] { time }.Concat(items.Select(Value))));
			}
			else
			{
				sb.AppendLine("Name" + sSeperator + "Value" + sSeperator + "Quality" + sSeperator + "Timestamp" + sSeperator + "MessageID");
				for (int i = 0; i < items.Count; i++)
					sb.AppendLine(Name(items[i], i) + sSeperator + Value(items[i]) + sSeperator + "Good" + sSeperator + time + sSeperator + i);
			}
			if (tb_Example != null)
				tb_Example.Text = sb.ToString();
		}
	}
}
