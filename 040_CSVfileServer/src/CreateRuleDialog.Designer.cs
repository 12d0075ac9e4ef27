using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CSVfileServer
{
    public partial class CreateRuleDialog
    {
        private GroupBox gbRules;
        private Button button1;
        private RadioButton rbSetColumn;
        private RadioButton rbSearchAndReplace;
        private RadioButton rbFilterData;
        private RadioButton rbSetDelimiter;
        private Button button2;
        private RadioButton rbSetHeaderRow;
        private RadioButton rbSetServerName;
        private RadioButton rb_transpose;
        private RadioButton rbsetlinenumbercolumn;
        private RadioButton rb_excel_columns;
        private RadioButton rb_open_source_folder;

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.gbRules = new System.Windows.Forms.GroupBox();
            this.rb_open_source_folder = new System.Windows.Forms.RadioButton();
            this.rb_excel_columns = new System.Windows.Forms.RadioButton();
            this.rb_transpose = new System.Windows.Forms.RadioButton();
            this.rbsetlinenumbercolumn = new System.Windows.Forms.RadioButton();
            this.rbSetServerName = new System.Windows.Forms.RadioButton();
            this.rbSetHeaderRow = new System.Windows.Forms.RadioButton();
            this.rbSetColumn = new System.Windows.Forms.RadioButton();
            this.rbSearchAndReplace = new System.Windows.Forms.RadioButton();
            this.rbFilterData = new System.Windows.Forms.RadioButton();
            this.rbSetDelimiter = new System.Windows.Forms.RadioButton();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.gbRules.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbRules
            // 
            this.gbRules.Controls.Add(this.rb_open_source_folder);
            this.gbRules.Controls.Add(this.rb_excel_columns);
            this.gbRules.Controls.Add(this.rb_transpose);
            this.gbRules.Controls.Add(this.rbsetlinenumbercolumn);
            this.gbRules.Controls.Add(this.rbSetServerName);
            this.gbRules.Controls.Add(this.rbSetHeaderRow);
            this.gbRules.Controls.Add(this.rbSetColumn);
            this.gbRules.Controls.Add(this.rbSearchAndReplace);
            this.gbRules.Controls.Add(this.rbFilterData);
            this.gbRules.Controls.Add(this.rbSetDelimiter);
            this.gbRules.Location = new System.Drawing.Point(13, 12);
            this.gbRules.Name = "gbRules";
            this.gbRules.Size = new System.Drawing.Size(199, 252);
            this.gbRules.TabIndex = 0;
            this.gbRules.TabStop = false;
            this.gbRules.Text = "Rules";
            // 
            // rb_open_source_folder
            // 
            this.rb_open_source_folder.AutoSize = true;
            this.rb_open_source_folder.Checked = true;
            this.rb_open_source_folder.Location = new System.Drawing.Point(6, 19);
            this.rb_open_source_folder.Name = "rb_open_source_folder";
            this.rb_open_source_folder.Size = new System.Drawing.Size(88, 17);
            this.rb_open_source_folder.TabIndex = 1;
            this.rb_open_source_folder.TabStop = true;
            this.rb_open_source_folder.Text = "Open &Source";
            this.rb_open_source_folder.UseVisualStyleBackColor = true;
            // 
            // rb_excel_columns
            // 
            this.rb_excel_columns.AutoSize = true;
            this.rb_excel_columns.Location = new System.Drawing.Point(6, 226);
            this.rb_excel_columns.Name = "rb_excel_columns";
            this.rb_excel_columns.Size = new System.Drawing.Size(113, 17);
            this.rb_excel_columns.TabIndex = 10;
            this.rb_excel_columns.Text = "Set E&xcel Columns";
            this.rb_excel_columns.UseVisualStyleBackColor = true;
            // 
            // rb_transpose
            // 
            this.rb_transpose.AutoSize = true;
            this.rb_transpose.Location = new System.Drawing.Point(6, 203);
            this.rb_transpose.Name = "rb_transpose";
            this.rb_transpose.Size = new System.Drawing.Size(75, 17);
            this.rb_transpose.TabIndex = 9;
            this.rb_transpose.Text = "&Transpose";
            this.rb_transpose.UseVisualStyleBackColor = true;
            // 
            // rbsetlinenumbercolumn
            // 
            this.rbsetlinenumbercolumn.AutoSize = true;
            this.rbsetlinenumbercolumn.Enabled = false;
            this.rbsetlinenumbercolumn.Location = new System.Drawing.Point(6, 180);
            this.rbsetlinenumbercolumn.Name = "rbsetlinenumbercolumn";
            this.rbsetlinenumbercolumn.Size = new System.Drawing.Size(142, 17);
            this.rbsetlinenumbercolumn.TabIndex = 8;
            this.rbsetlinenumbercolumn.Text = "Set &Line Number Column";
            this.rbsetlinenumbercolumn.UseVisualStyleBackColor = true;
            // 
            // rbSetServerName
            // 
            this.rbSetServerName.AutoSize = true;
            this.rbSetServerName.Location = new System.Drawing.Point(6, 157);
            this.rbSetServerName.Name = "rbSetServerName";
            this.rbSetServerName.Size = new System.Drawing.Size(106, 17);
            this.rbSetServerName.TabIndex = 7;
            this.rbSetServerName.Text = "Set Server &Name";
            this.rbSetServerName.UseVisualStyleBackColor = true;
            // 
            // rbSetHeaderRow
            // 
            this.rbSetHeaderRow.AutoSize = true;
            this.rbSetHeaderRow.Location = new System.Drawing.Point(6, 134);
            this.rbSetHeaderRow.Name = "rbSetHeaderRow";
            this.rbSetHeaderRow.Size = new System.Drawing.Size(104, 17);
            this.rbSetHeaderRow.TabIndex = 6;
            this.rbSetHeaderRow.Text = "Set &Header Row";
            this.rbSetHeaderRow.UseVisualStyleBackColor = true;
            // 
            // rbSetColumn
            // 
            this.rbSetColumn.AutoSize = true;
            this.rbSetColumn.Location = new System.Drawing.Point(6, 111);
            this.rbSetColumn.Name = "rbSetColumn";
            this.rbSetColumn.Size = new System.Drawing.Size(79, 17);
            this.rbSetColumn.TabIndex = 5;
            this.rbSetColumn.Text = "Set &Column";
            this.rbSetColumn.UseVisualStyleBackColor = true;
            // 
            // rbSearchAndReplace
            // 
            this.rbSearchAndReplace.AutoSize = true;
            this.rbSearchAndReplace.Location = new System.Drawing.Point(6, 88);
            this.rbSearchAndReplace.Name = "rbSearchAndReplace";
            this.rbSearchAndReplace.Size = new System.Drawing.Size(123, 17);
            this.rbSearchAndReplace.TabIndex = 4;
            this.rbSearchAndReplace.Text = "Search and &Replace";
            this.rbSearchAndReplace.UseVisualStyleBackColor = true;
            // 
            // rbFilterData
            // 
            this.rbFilterData.AutoSize = true;
            this.rbFilterData.Location = new System.Drawing.Point(6, 65);
            this.rbFilterData.Name = "rbFilterData";
            this.rbFilterData.Size = new System.Drawing.Size(73, 17);
            this.rbFilterData.TabIndex = 3;
            this.rbFilterData.Text = "&Filter Data";
            this.rbFilterData.UseVisualStyleBackColor = true;
            // 
            // rbSetDelimiter
            // 
            this.rbSetDelimiter.AutoSize = true;
            this.rbSetDelimiter.Location = new System.Drawing.Point(6, 42);
            this.rbSetDelimiter.Name = "rbSetDelimiter";
            this.rbSetDelimiter.Size = new System.Drawing.Size(84, 17);
            this.rbSetDelimiter.TabIndex = 2;
            this.rbSetDelimiter.Text = "Set &Delimiter";
            this.rbSetDelimiter.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(56, 270);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "&OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(137, 270);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "&Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // CreateRuleDialog
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(224, 305);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.gbRules);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(240, 270);
            this.Name = "CreateRuleDialog";
            this.Text = "Create New Rule";
            this.Load += new System.EventHandler(this.CreateRuleDialog_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CreateRuleDialog_KeyDown);
            this.gbRules.ResumeLayout(false);
            this.gbRules.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
