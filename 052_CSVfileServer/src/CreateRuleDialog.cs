/*
 * Modal form that asks the user to pick one rule type from a group of radio buttons and returns it
 * in RuleDialogResult. Load stores a RuleDialogResult value in each button's Tag; OK or the Enter
 * key then reads the Tag of the checked button, sets DialogResult to OK and closes, while Cancel
 * closes with DialogResult.Cancel and leaves the property unset.
 */
using System;
using System.Linq;
using CsvClassLibrary;

namespace CSVfileServer
{
    public class CreateRuleDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.GroupBox gbRules;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.RadioButton rbSetColumn;
        private System.Windows.Forms.RadioButton rbSearchAndReplace;
        private System.Windows.Forms.RadioButton rbFilterData;
        private System.Windows.Forms.RadioButton rbSetDelimiter;
        private System.Windows.Forms.RadioButton rbOpenSource;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.RadioButton rbSetHeaderRow;
        private System.Windows.Forms.RadioButton rbSetServerName;
        private System.Windows.Forms.RadioButton rbSetLineNumber;
        private System.Windows.Forms.RadioButton rbTranspose;

        /// <summary>
        /// Chosen rule; assigned only when the dialog closes through Ok.
        /// </summary>
        public RuleDialogResult RuleDialogResult { get; set; }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateRuleDialog" /> class.
        /// </summary>
        public CreateRuleDialog()
        {
            InitializeComponent();
            Icon = CSVfileServer.Properties.Resources.opc_csv_xml;
        }

        /// <summary>
        /// Unboxes the Tag assigned in CreateRuleDialog_Load, so Ok must run after the form has
        /// loaded.
        /// </summary>
        private RuleDialogResult CheckGroupBox(System.Windows.Forms.RadioButton checkedButton)
        {
            return (RuleDialogResult)checkedButton.Tag;
        }

        /// <summary>
        /// Tags drive the result: a new radio button needs a Tag here, or CheckGroupBox cannot
        /// unbox it. Set header row is disabled in InitializeComponent and cannot be picked.
        /// </summary>
        private void CreateRuleDialog_Load(object sender, EventArgs e)
        {
            rbOpenSource.Tag = RuleDialogResult.OpenSourceRule;
            rbSetDelimiter.Tag = RuleDialogResult.SetDelimiter;
            rbFilterData.Tag = RuleDialogResult.FilterData;
            rbSearchAndReplace.Tag = RuleDialogResult.SearchAndReplace;
            rbSetColumn.Tag = RuleDialogResult.SetColumn;
            rbSetHeaderRow.Tag = RuleDialogResult.SetHeaderRow;
            rbSetServerName.Tag = RuleDialogResult.SetServerName;
            rbSetLineNumber.Tag = RuleDialogResult.LineNumberColumn;
            rbTranspose.Tag = RuleDialogResult.Transpose;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Ok();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// KeyPreview is enabled in InitializeComponent, so the form receives Enter even while a
        /// child control has focus.
        /// </summary>
        private void CreateRuleDialog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyData == System.Windows.Forms.Keys.Return)
            {
                Ok();
            }
        }

        private void Ok()
        {
            // Takes the first checked button in the group; Open source file starts checked, so one
            // is normally selected.
            var rule = gbRules?.Controls?.OfType<System.Windows.Forms.RadioButton>()?.FirstOrDefault(r => r.Checked);
            var type = CheckGroupBox(rule);
            RuleDialogResult = type;

            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components stays null here because InitializeComponent never assigns it, so only the
            // base form's resources are released.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbRules = new System.Windows.Forms.GroupBox();
            this.rbSetLineNumber = new System.Windows.Forms.RadioButton();
            this.rbTranspose = new System.Windows.Forms.RadioButton();
            this.rbSetServerName = new System.Windows.Forms.RadioButton();
            this.rbSetHeaderRow = new System.Windows.Forms.RadioButton();
            this.rbSetColumn = new System.Windows.Forms.RadioButton();
            this.rbSearchAndReplace = new System.Windows.Forms.RadioButton();
            this.rbFilterData = new System.Windows.Forms.RadioButton();
            this.rbSetDelimiter = new System.Windows.Forms.RadioButton();
            this.rbOpenSource = new System.Windows.Forms.RadioButton();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.gbRules.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbRules
            // 
            this.gbRules.Controls.Add(this.rbSetLineNumber);
            this.gbRules.Controls.Add(this.rbTranspose);
            this.gbRules.Controls.Add(this.rbSetServerName);
            this.gbRules.Controls.Add(this.rbSetHeaderRow);
            this.gbRules.Controls.Add(this.rbSetColumn);
            this.gbRules.Controls.Add(this.rbSearchAndReplace);
            this.gbRules.Controls.Add(this.rbFilterData);
            this.gbRules.Controls.Add(this.rbSetDelimiter);
            this.gbRules.Controls.Add(this.rbOpenSource);
            this.gbRules.Location = new System.Drawing.Point(13, 13);
            this.gbRules.Name = "gbRules";
            this.gbRules.Size = new System.Drawing.Size(229, 234);
            this.gbRules.TabIndex = 0;
            this.gbRules.TabStop = false;
            this.gbRules.Text = "Rules";
            // 
            // rbSetLineNumber
            // 
            this.rbSetLineNumber.AutoSize = true;
            this.rbSetLineNumber.Location = new System.Drawing.Point(7, 185);
            this.rbSetLineNumber.Name = "rbSetLineNumber";
            this.rbSetLineNumber.Size = new System.Drawing.Size(135, 17);
            this.rbSetLineNumber.TabIndex = 7;
            this.rbSetLineNumber.Text = "Set &line number column";
            this.rbSetLineNumber.UseVisualStyleBackColor = true;
            // 
            // rbTranspose
            // 
            this.rbTranspose.AutoSize = true;
            this.rbTranspose.Location = new System.Drawing.Point(7, 208);
            this.rbTranspose.Name = "rbTranspose";
            this.rbTranspose.Size = new System.Drawing.Size(75, 17);
            this.rbTranspose.TabIndex = 8;
            this.rbTranspose.Text = "&Transpose";
            this.rbTranspose.UseVisualStyleBackColor = true;
            // 
            // rbSetServerName
            // 
            this.rbSetServerName.AutoSize = true;
            this.rbSetServerName.Location = new System.Drawing.Point(7, 162);
            this.rbSetServerName.Name = "rbSetServerName";
            this.rbSetServerName.Size = new System.Drawing.Size(102, 17);
            this.rbSetServerName.TabIndex = 6;
            this.rbSetServerName.Text = "Set server &name";
            this.rbSetServerName.UseVisualStyleBackColor = true;
            // 
            // rbSetHeaderRow
            // 
            this.rbSetHeaderRow.AutoSize = true;
            this.rbSetHeaderRow.Enabled = false;
            this.rbSetHeaderRow.Location = new System.Drawing.Point(7, 139);
            this.rbSetHeaderRow.Name = "rbSetHeaderRow";
            this.rbSetHeaderRow.Size = new System.Drawing.Size(97, 17);
            this.rbSetHeaderRow.TabIndex = 5;
            this.rbSetHeaderRow.Text = "Set &header row";
            this.rbSetHeaderRow.UseVisualStyleBackColor = true;
            // 
            // rbSetColumn
            // 
            this.rbSetColumn.AutoSize = true;
            this.rbSetColumn.Location = new System.Drawing.Point(7, 116);
            this.rbSetColumn.Name = "rbSetColumn";
            this.rbSetColumn.Size = new System.Drawing.Size(78, 17);
            this.rbSetColumn.TabIndex = 4;
            this.rbSetColumn.Text = "Set &column";
            this.rbSetColumn.UseVisualStyleBackColor = true;
            // 
            // rbSearchAndReplace
            // 
            this.rbSearchAndReplace.AutoSize = true;
            this.rbSearchAndReplace.Location = new System.Drawing.Point(7, 92);
            this.rbSearchAndReplace.Name = "rbSearchAndReplace";
            this.rbSearchAndReplace.Size = new System.Drawing.Size(118, 17);
            this.rbSearchAndReplace.TabIndex = 3;
            this.rbSearchAndReplace.Text = "Search and &replace";
            this.rbSearchAndReplace.UseVisualStyleBackColor = true;
            // 
            // rbFilterData
            // 
            this.rbFilterData.AutoSize = true;
            this.rbFilterData.Location = new System.Drawing.Point(7, 68);
            this.rbFilterData.Name = "rbFilterData";
            this.rbFilterData.Size = new System.Drawing.Size(71, 17);
            this.rbFilterData.TabIndex = 2;
            this.rbFilterData.Text = "&Filter data";
            this.rbFilterData.UseVisualStyleBackColor = true;
            // 
            // rbSetDelimiter
            // 
            this.rbSetDelimiter.AutoSize = true;
            this.rbSetDelimiter.Location = new System.Drawing.Point(7, 44);
            this.rbSetDelimiter.Name = "rbSetDelimiter";
            this.rbSetDelimiter.Size = new System.Drawing.Size(82, 17);
            this.rbSetDelimiter.TabIndex = 1;
            this.rbSetDelimiter.Text = "Set &delimiter";
            this.rbSetDelimiter.UseVisualStyleBackColor = true;
            // 
            // rbOpenSource
            // 
            this.rbOpenSource.AutoSize = true;
            this.rbOpenSource.Checked = true;
            this.rbOpenSource.Location = new System.Drawing.Point(7, 20);
            this.rbOpenSource.Name = "rbOpenSource";
            this.rbOpenSource.Size = new System.Drawing.Size(102, 17);
            this.rbOpenSource.TabIndex = 0;
            this.rbOpenSource.TabStop = true;
            this.rbOpenSource.Text = "Open &source file";
            this.rbOpenSource.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(86, 253);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "&OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(167, 253);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "&Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // CreateRuleDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(254, 288);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.gbRules);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(270, 327);
            this.Name = "CreateRuleDialog";
            this.Text = "Create New Rule";
            this.Load += new System.EventHandler(this.CreateRuleDialog_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CreateRuleDialog_KeyDown);
            this.gbRules.ResumeLayout(false);
            this.gbRules.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
