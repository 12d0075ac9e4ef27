/*
 * Presents a modal list of archive destinations and reports the pick both as the list text and as
 * an ArchiveChoiceType value. The constructor preselects an item. The Next button, Enter (the
 * AcceptButton) or a double-click on an item closes the dialog with OK, and letter keys jump the
 * selection. Callers read Choice after ShowDialog returns; it re-derives the enum from the current
 * list text on every read.
 */
using System;
using System.Resources;
using System.Windows.Forms;

namespace OPCExpert
{
    public partial class ArchiveChoice : Form
    {
        private Label label8;
        private GroupBox groupBox4;
        private ListBox listBox1;
        private Button btn_Ok;
        private Button btn_Cancel;

        public ArchiveChoice()
        {
            InitializeComponent();
            // Index 1 is "CSV (Excel)" in the designer's item order; having a selection here means
            // _choice has a SelectedItem to read.
            listBox1.SelectedIndex = 1;

        }

        public string _choice // This is the choice regardless of the kind of archive
        {
            get { return listBox1.SelectedItem.ToString(); }
            private set { }
        }

        public ArchiveChoiceType Choice // This is the choice converted to an enumeration for easier use in code
        {
            get { return GetChoice(); }
        }

        /// <summary>
        /// Matches the exact display text, so a list item renamed or added without a matching case
        /// yields None; e.g. "MySQL" gives ArchiveChoiceType.MySQL.
        /// </summary>
        private ArchiveChoiceType GetChoice()
        {
            switch (_choice)
            {
                case "CSV (Excel)":
                    return ArchiveChoiceType.CsvExcel;
                case "MQTT Broker":
                    return ArchiveChoiceType.MqttBroker;
                case "Microsoft Azure":
                    return ArchiveChoiceType.AzureBroker;
                case "Amazon AWS":
                    return ArchiveChoiceType.AmazonBroker;
                case "Microsoft SQL Server":
                    return ArchiveChoiceType.SQL;
                case "MySQL":
                    return ArchiveChoiceType.MySQL;
                case "MongoDB":
                    return ArchiveChoiceType.MongoDB;
                case "SQLite":
                    return ArchiveChoiceType.SQLite;
                case "Rest API":
                    return ArchiveChoiceType.RestAPI;
                case "Data Diode (MQTT)":
                    return ArchiveChoiceType.MqttDataDiode;
                default: return ArchiveChoiceType.None;
            }
        }

        private void btn_Ok_Click(object sender, EventArgs e)
        {
            // Assigning DialogResult on a modal form closes it and makes ShowDialog return this
            // value.
            DialogResult = DialogResult.OK;
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void listBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // IndexFromPoint returns NoMatches for a double-click on the blank area below the
            // items, which leaves the dialog open.
            int index = this.listBox1.IndexFromPoint(e.Location);
            if (index != System.Windows.Forms.ListBox.NoMatches)
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Sees keys before the focused control because the designer sets KeyPreview; each listed
        /// key selects a fixed index in the designer's item order, e.g. Z selects 0 (Amazon AWS)
        /// and L selects 7 (MySQL), and other keys change nothing.
        /// </summary>
        private void ArchiveChoice_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Z:
                    listBox1.SelectedIndex = 0;
                    break;
                case Keys.V:
                    listBox1.SelectedIndex = 1;
                    break;
                case Keys.U:
                    listBox1.SelectedIndex = 2;
                    break;
                case Keys.Q:
                    listBox1.SelectedIndex = 3;
                    break;
                case Keys.D:
                    listBox1.SelectedIndex = 4;
                    // Only this case suppresses the key press, so the focused control never
                    // receives D.
                    e.SuppressKeyPress = true;
                    break;
                case Keys.B:
                    listBox1.SelectedIndex = 5;
                    break;
                case Keys.Y:
                    listBox1.SelectedIndex = 6;
                    break;
                case Keys.L:
                    listBox1.SelectedIndex = 7;
                    break;
            }
        }
    }
}
