using System.Windows.Forms;
using CommonInterfaces.Modals;


namespace ExpertModals
{
    partial class ServersSetupDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServersSetupDialog));
            this.servers_grid = new System.Windows.Forms.DataGridView();
            this.descriptioncolumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.enabledcolumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Servicecolumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.DAservercolumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.configurecolumn = new System.Windows.Forms.DataGridViewButtonColumn();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_apply = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btn_OK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.servers_grid)).BeginInit();
            this.SuspendLayout();
            // 
            // servers_grid
            // 
            this.servers_grid.AllowUserToAddRows = false;
            this.servers_grid.AllowUserToDeleteRows = false;
            this.servers_grid.AllowUserToResizeColumns = false;
            this.servers_grid.AllowUserToResizeRows = false;
            this.servers_grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.servers_grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.descriptioncolumn,
            this.enabledcolumn,
            this.Servicecolumn,
            this.DAservercolumn,
            this.configurecolumn});
            this.servers_grid.Location = new System.Drawing.Point(12, 8);
            this.servers_grid.Name = "servers_grid";
            this.servers_grid.RowHeadersVisible = false;
            this.servers_grid.Size = new System.Drawing.Size(527, 231);
            this.servers_grid.TabIndex = 7;
            this.servers_grid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.servers_grid_CellContentClick);
            this.servers_grid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.servers_grid_CellValueChanged);
            // 
            // descriptioncolumn
            // 
            this.descriptioncolumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.descriptioncolumn.FillWeight = 150F;
            this.descriptioncolumn.HeaderText = "Description";
            this.descriptioncolumn.Name = "descriptioncolumn";
            this.descriptioncolumn.ReadOnly = true;
            // 
            // enabledcolumn
            // 
            this.enabledcolumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.enabledcolumn.FillWeight = 50F;
            this.enabledcolumn.HeaderText = "Enabled";
            this.enabledcolumn.Name = "enabledcolumn";
            this.enabledcolumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // Servicecolumn
            // 
            this.Servicecolumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Servicecolumn.FillWeight = 50F;
            this.Servicecolumn.HeaderText = "Service";
            this.Servicecolumn.Name = "Servicecolumn";
            this.Servicecolumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // DAservercolumn
            // 
            this.DAservercolumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.DAservercolumn.FillWeight = 50F;
            this.DAservercolumn.HeaderText = "DA";
            this.DAservercolumn.Name = "DAservercolumn";
            this.DAservercolumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // configurecolumn
            // 
            this.configurecolumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.configurecolumn.HeaderText = "";
            this.configurecolumn.Name = "configurecolumn";
            this.configurecolumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.configurecolumn.Text = "Configuration";
            this.configurecolumn.UseColumnTextForButtonValue = true;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 12);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(527, 23);
            this.progressBar1.TabIndex = 8;
            // 
            // btn_cancel
            // 
            this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_cancel.Location = new System.Drawing.Point(383, 245);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_cancel.TabIndex = 9;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // btn_apply
            // 
            this.btn_apply.Location = new System.Drawing.Point(464, 245);
            this.btn_apply.Name = "btn_apply";
            this.btn_apply.Size = new System.Drawing.Size(75, 23);
            this.btn_apply.TabIndex = 10;
            this.btn_apply.Text = "&Apply";
            this.btn_apply.UseVisualStyleBackColor = true;
            this.btn_apply.Click += new System.EventHandler(this.btn_apply_Click_1);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(527, 32);
            this.label1.TabIndex = 11;
            this.label1.Text = "label1";
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(302, 245);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 12;
            this.btn_OK.Text = "&OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click_1);
            // 
            // ServersSetupDialog
            // 
            this.AcceptButton = this.btn_apply;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new System.Drawing.Size(551, 280);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btn_apply);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.servers_grid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServersSetupDialog";
            this.Text = "OPC Expert Servers";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ServersSetupDialog_FormClosed);
            this.Load += new System.EventHandler(this.ServerOptions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.servers_grid)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private CommonInterfaces.Modals.CustomProgressBar Progress;
        private System.Windows.Forms.DataGridView servers_grid;
        private System.Windows.Forms.ToolTip toolTip1;
        private Label label1;
        private Button btn_OK;
        private DataGridViewTextBoxColumn descriptioncolumn;
        private DataGridViewCheckBoxColumn enabledcolumn;
        private DataGridViewCheckBoxColumn Servicecolumn;
        private DataGridViewCheckBoxColumn DAservercolumn;
        private DataGridViewButtonColumn configurecolumn;
        private ProgressBar progressBar1;
        private Button btn_cancel;
        private Button btn_apply;
    }
}
