using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resources;

namespace Expert_Server_Configuration.Modals
{
    /// <summary>
    /// Asks how the history of the selected items is read (raw or an aggregate, over which time span)
    /// and where it goes: CSV files (one per item or combined, in a folder or on the desktop), Excel or
    /// a window.
    /// </summary>
    public class ExportHistoricalData : Form
    {
        public bool bRawData => rb_Raw.Checked;
        public object CalculationsChoice => cb_Aggregate.SelectedItem;
        public int iPeriodicNumber => (int)nud_Period.Value;
        public bool UseSlopedExtrapolation => cb_Sloped.Checked;
        public bool bFromNow => rb_FromDate.Checked;
        public bool bFromTime => rb_FromTime.Checked;
        public int iFromNumberChoice => (int)nud_From.Value;
        public int iFromTimeFrameChoiceIndex => cb_FromUnit.SelectedIndex;
        public DateTime dFromDate => dtp_From.Value.Date;
        public DateTime dFromDateTime => dtp_From.Value;
        public bool bToNow => cb_ToNow.Checked;
        public DateTime dToDate => dtp_To.Value.Date;
        public DateTime dToDateTime => dtp_To.Value;
        public bool ToCSV => rb_CSV.Checked;
        public bool ToExcel => rb_Excel.Checked;
        public bool ToWindow => rb_Window.Checked;
        public bool bOnePerItem => cb_OnePerItem.Checked;
        public bool bDesktop => cb_Desktop.Checked;
        public string sFilePath => tb_Folder.Text;
        public string sFileName => tb_FileName.Text;

        private readonly RadioButton rb_Raw = new RadioButton { Text = "Raw values", Checked = true, AutoSize = true };
        private readonly RadioButton rb_Processed = new RadioButton { Text = "Aggregate", AutoSize = true };
        private readonly ComboBox cb_Aggregate = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly NumericUpDown nud_Period = new NumericUpDown { Maximum = int.MaxValue, Value = 60000, Width = 90 };
        private readonly CheckBox cb_Sloped = new CheckBox { Text = "Sloped extrapolation", AutoSize = true };
        private readonly RadioButton rb_All = new RadioButton { Text = "All history", AutoSize = true };
        private readonly RadioButton rb_FromTime = new RadioButton { Text = "The last", Checked = true, AutoSize = true };
        private readonly RadioButton rb_FromDate = new RadioButton { Text = "From", AutoSize = true };
        private readonly NumericUpDown nud_From = new NumericUpDown { Maximum = 100000, Value = 1, Width = 60 };
        private readonly ComboBox cb_FromUnit = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        private readonly DateTimePicker dtp_From = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 160 };
        private readonly CheckBox cb_ToNow = new CheckBox { Text = "Until now", Checked = true, AutoSize = true };
        private readonly DateTimePicker dtp_To = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 160 };
        private readonly RadioButton rb_CSV = new RadioButton { Text = "CSV", Checked = true, AutoSize = true };
        private readonly RadioButton rb_Excel = new RadioButton { Text = "Excel", AutoSize = true };
        private readonly RadioButton rb_Window = new RadioButton { Text = "Window", AutoSize = true };
        private readonly CheckBox cb_OnePerItem = new CheckBox { Text = "One file per item", AutoSize = true };
        private readonly CheckBox cb_Desktop = new CheckBox { Text = "On the desktop", AutoSize = true };
        private readonly TextBox tb_Folder = new TextBox { Width = 260, Text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) };
        private readonly TextBox tb_FileName = new TextBox { Width = 160, Text = "History" };

        public ExportHistoricalData(List<EItem> items)
        {
            Text = "Read history of " + items.Count + " item(s)";
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            cb_FromUnit.Items.AddRange(new object[] { "Seconds", "Minutes", "Hours", "Days", "Months", "Years" });
            cb_FromUnit.SelectedIndex = 2;
            foreach (var aggregate in typeof(Opc.Ua.Server.AggregateIds).GetFields())
                cb_Aggregate.Items.Add(new AggregateChoice(aggregate.Name, (Opc.Ua.NodeId)aggregate.GetValue(null)));
            cb_Aggregate.SelectedIndex = 0;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
            layout.Controls.Add(Row(new Panel { Width = 0 }, rb_Raw, rb_Processed, cb_Aggregate, new Label { Text = "Interval (ms)", AutoSize = true }, nud_Period, cb_Sloped));
            layout.Controls.Add(Row(new Panel { Width = 0 }, rb_All, rb_FromTime, nud_From, cb_FromUnit, rb_FromDate, dtp_From));
            layout.Controls.Add(Row(new Panel { Width = 0 }, cb_ToNow, dtp_To));
            layout.Controls.Add(Row(new Panel { Width = 0 }, rb_CSV, rb_Excel, rb_Window, cb_OnePerItem, cb_Desktop));
            layout.Controls.Add(Row(new Panel { Width = 0 }, new Label { Text = "Folder", AutoSize = true }, tb_Folder, new Label { Text = "File name", AutoSize = true }, tb_FileName));
            layout.Controls.Add(Row(new Panel { Width = 0 }, ok, cancel));
            Controls.Add(layout);
        }

        /// <summary>A group of controls on one line; its own panel keeps its radio buttons apart from other lines.</summary>
        private static FlowLayoutPanel Row(params Control[] controls)
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            row.Controls.AddRange(controls);
            return row;
        }

        /// <summary>A standard aggregate function; its NodeId names it to the server.</summary>
        private class AggregateChoice : Opc.Ua.INode
        {
            public AggregateChoice(string name, Opc.Ua.NodeId nodeid) { DisplayName = new Opc.Ua.LocalizedText(name); NodeId = new Opc.Ua.ExpandedNodeId(nodeid); BrowseName = new Opc.Ua.QualifiedName(name); }
            public Opc.Ua.ExpandedNodeId NodeId { get; }
            public Opc.Ua.NodeClass NodeClass => Opc.Ua.NodeClass.Object;
            public Opc.Ua.QualifiedName BrowseName { get; }
            public Opc.Ua.LocalizedText DisplayName { get; }
            public override string ToString() => DisplayName.Text;
        }
    }

    /// <summary>Shows the history read for one item as a list of values.</summary>
    public class HDAToWindow : Form
    {
        public HistoricalValues Values { get; set; }

        private readonly ListView lv_Values = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true };

        public HDAToWindow()
        {
            Size = new Size(600, 400);
            lv_Values.Columns.Add("Timestamp", 180);
            lv_Values.Columns.Add("Value", 200);
            lv_Values.Columns.Add("Quality", 120);
            Controls.Add(lv_Values);
        }

        public void DisplayValues()
        {
            lv_Values.Items.Clear();
            Text = "History of " + Values.Item?.UserFriendlyName;
            foreach (var update in Values.Updates ?? new List<ItemContainer>())
                lv_Values.Items.Add(new ListViewItem(new[] { update.SourceTimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"), Convert.ToString(update.Value), update.StatusCode.ToString() }));
        }
    }

    /// <summary>Picks one resource of a list.</summary>
    public class GenericItemSelector : Form
    {
        public Resource Selection { get; private set; }

        private readonly ListBox lb_Items = new ListBox { Dock = DockStyle.Fill };
        private readonly List<Resource> m_items;

        public GenericItemSelector(List<Resource> items)
        {
            m_items = items ?? new List<Resource>();
            Text = "Select";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(360, 280);
            foreach (var item in m_items) lb_Items.Items.Add(item.BrowsePath ?? item.UserFriendlyName);
            if (lb_Items.Items.Count > 0) lb_Items.SelectedIndex = 0;
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += (s, e) => Accept();
            lb_Items.DoubleClick += (s, e) => Accept();
            Controls.Add(lb_Items);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        private void Accept()
        {
            if (lb_Items.SelectedIndex < 0) return;
            Selection = m_items[lb_Items.SelectedIndex];
            DialogResult = DialogResult.OK;
        }
    }
}
