namespace UaServerConfiguration.Modals
{
    partial class AddCachedComputer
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

        private void InitializeComponent()
        {
            this.tb_Computer = new System.Windows.Forms.TextBox();
            this.lbl_Comp = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.mtb_Port = new System.Windows.Forms.MaskedTextBox();
            this.btn_Add = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tb_Computer
            // 
            this.tb_Computer.Location = new System.Drawing.Point(152, 21);
            this.tb_Computer.Name = "tb_Computer";
            this.tb_Computer.Size = new System.Drawing.Size(100, 20);
            this.tb_Computer.TabIndex = 0;
            // 
            // lbl_Comp
            // 
            this.lbl_Comp.AutoSize = true;
            this.lbl_Comp.Location = new System.Drawing.Point(13, 24);
            this.lbl_Comp.Name = "lbl_Comp";
            this.lbl_Comp.Size = new System.Drawing.Size(120, 13);
            this.lbl_Comp.TabIndex = 2;
            this.lbl_Comp.Text = "Computer or IP address:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(104, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Port:";
            // 
            // mtb_Port
            // 
            this.mtb_Port.Location = new System.Drawing.Point(152, 47);
            this.mtb_Port.Name = "mtb_Port";
            this.mtb_Port.Size = new System.Drawing.Size(100, 20);
            this.mtb_Port.TabIndex = 4;
            this.mtb_Port.Text = "57888";
            // 
            // btn_Add
            // 
            this.btn_Add.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_Add.Location = new System.Drawing.Point(147, 123);
            this.btn_Add.Name = "btn_Add";
            this.btn_Add.Size = new System.Drawing.Size(75, 23);
            this.btn_Add.TabIndex = 5;
            this.btn_Add.Text = "Add";
            this.btn_Add.UseVisualStyleBackColor = true;
            this.btn_Add.Click += new System.EventHandler(this.btn_Add_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(228, 123);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 6;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // AddCachedComputer
            // 
            this.AcceptButton = this.btn_Add;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(315, 158);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Add);
            this.Controls.Add(this.mtb_Port);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lbl_Comp);
            this.Controls.Add(this.tb_Computer);
            this.Name = "AddCachedComputer";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AddCachedComputer";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox tb_Computer;
        private System.Windows.Forms.Label lbl_Comp;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.MaskedTextBox mtb_Port;
        private System.Windows.Forms.Button btn_Add;
        private System.Windows.Forms.Button btn_Cancel;
    }
}
