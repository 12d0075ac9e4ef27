namespace OPCExpert.Modals
{
    partial class UAMethodCall
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lv_Outputargs = new System.Windows.Forms.ListView();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.btn_Call = new System.Windows.Forms.Button();
            this.dgv_Inputargs = new System.Windows.Forms.DataGridView();
            this.Name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DataType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Description = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tt_tippy = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_Inputargs)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Input Arguments";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 250);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(92, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Output Arguments";
            // 
            // lv_Outputargs
            // 
            this.lv_Outputargs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6});
            this.lv_Outputargs.Location = new System.Drawing.Point(12, 266);
            this.lv_Outputargs.Name = "lv_Outputargs";
            this.lv_Outputargs.Size = new System.Drawing.Size(776, 172);
            this.lv_Outputargs.TabIndex = 3;
            this.lv_Outputargs.UseCompatibleStateImageBehavior = false;
            this.lv_Outputargs.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Name";
            this.columnHeader4.Width = 133;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Value";
            this.columnHeader5.Width = 150;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Description";
            this.columnHeader6.Width = 487;
            // 
            // btn_Call
            // 
            this.btn_Call.Location = new System.Drawing.Point(713, 209);
            this.btn_Call.Name = "btn_Call";
            this.btn_Call.Size = new System.Drawing.Size(75, 23);
            this.btn_Call.TabIndex = 4;
            this.btn_Call.Text = "Call";
            this.btn_Call.UseVisualStyleBackColor = true;
            this.btn_Call.Click += new System.EventHandler(this.btn_Call_Click);
            // 
            // dgv_Inputargs
            // 
            this.dgv_Inputargs.AllowUserToAddRows = false;
            this.dgv_Inputargs.AllowUserToDeleteRows = false;
            this.dgv_Inputargs.AllowUserToResizeColumns = false;
            this.dgv_Inputargs.AllowUserToResizeRows = false;
            this.dgv_Inputargs.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgv_Inputargs.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_Inputargs.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Name,
            this.DataType,
            this.Value,
            this.Description});
            this.dgv_Inputargs.Location = new System.Drawing.Point(15, 32);
            this.dgv_Inputargs.Name = "dgv_Inputargs";
            this.dgv_Inputargs.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgv_Inputargs.Size = new System.Drawing.Size(773, 171);
            this.dgv_Inputargs.TabIndex = 5;
            this.dgv_Inputargs.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_Inputargs_CellDoubleClick);
            this.dgv_Inputargs.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgv_Inputargs_DataError);
            // 
            // Name
            // 
            this.Name.HeaderText = "Name";
            this.Name.Name = "Name";
            this.Name.ReadOnly = true;
            // 
            // DataType
            // 
            this.DataType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.DataType.HeaderText = "DataType";
            this.DataType.Name = "DataType";
            this.DataType.Width = 79;
            // 
            // Value
            // 
            this.Value.HeaderText = "Value";
            this.Value.Name = "Value";
            // 
            // Description
            // 
            this.Description.HeaderText = "Description";
            this.Description.Name = "Description";
            this.Description.ReadOnly = true;
            // 
            // UAMethodCall
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.dgv_Inputargs);
            this.Controls.Add(this.btn_Call);
            this.Controls.Add(this.lv_Outputargs);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "UAMethodCall";
            ((System.ComponentModel.ISupportInitialize)(this.dgv_Inputargs)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListView lv_Outputargs;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.Button btn_Call;
        private System.Windows.Forms.DataGridView dgv_Inputargs;
        private System.Windows.Forms.ToolTip tt_tippy;
        private System.Windows.Forms.DataGridViewTextBoxColumn Name;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataType;
        private System.Windows.Forms.DataGridViewTextBoxColumn Value;
        private System.Windows.Forms.DataGridViewTextBoxColumn Description;
    }
}
