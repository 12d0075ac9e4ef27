/*
 * Lets the user pick one rule type from a group of radio buttons and hands it back as a rule name
 * string. Load stores each button's rule name in its Tag. OK, or Enter caught through key preview,
 * reads the checked button's Tag into RuleDialogResult and closes with DialogResult.OK. Cancel
 * closes with DialogResult.Cancel.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CSVfileServer.Properties;

namespace CSVfileServer
{
    public partial class CreateRuleDialog : Form
    {
        public CreateRuleDialog()
        {
            InitializeComponent();
            Icon = Resources.opc_csv_xml;
        }

        public string RuleDialogResult { get; set; }

        /// <summary>
        /// Returns the rule name that CreateRuleDialog_Load stored in the button's Tag, so it
        /// returns null if called before Load has run.
        /// </summary>
        private string CheckGroupBox(RadioButton checkedButton)
        {
            return (string)checkedButton.Tag;
        }

        private void CreateRuleDialog_Load(object sender, EventArgs e)
        {
            rbSetDelimiter.Tag = "SetDelimiterRule";
            rbFilterData.Tag = "FilterDataRule";
            rbSearchAndReplace.Tag = "SearchAndReplaceRule";
            rbSetColumn.Tag = "SetColumnRule";
            rbSetHeaderRow.Tag = "SetHeaderRowRule";
            rbSetServerName.Tag = "SetServerNameRule";
            rbsetlinenumbercolumn.Tag = "LineNumberColumnRule";
            rb_transpose.Tag = "TransposeRule";
            rb_excel_columns.Tag = "ExcelFormatRule";
            rb_open_source_folder.Tag = "OpenSourceFolderRule";

        }

        private void button1_Click(object sender, EventArgs e)
        {
           Ok();

        }

        private void button2_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void CreateRuleDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
                Ok();

        }

        private void Ok()
        {
            // Radio buttons in one group box uncheck each other, so at most one matches; the Open
            // Source button starts checked.
            RuleDialogResult = CheckGroupBox(
                gbRules?.Controls.OfType<RadioButton>().FirstOrDefault(r => r.Checked));
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
