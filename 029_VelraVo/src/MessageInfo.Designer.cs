namespace VelraVo
{
    partial class MessageInfo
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageInfo));
            this.btn_Up1 = new System.Windows.Forms.Button();
            this.btn_Down1 = new System.Windows.Forms.Button();
            this.lbSourceComputerName = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lbDate = new System.Windows.Forms.Label();
            this.lbLevel = new System.Windows.Forms.Label();
            this.lbImage = new System.Windows.Forms.Label();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.btn_uptop = new System.Windows.Forms.Button();
            this.btn_downbottom = new System.Windows.Forms.Button();
            this.lbDestinationComputerName = new System.Windows.Forms.Label();
            this.lb_ErrorCode = new System.Windows.Forms.Label();
            this.web_HtmlMessage = new CommonInterfaces.TextToHtmlWebControl();
            this.SuspendLayout();
            // 
            // btn_Up1
            // 
            this.btn_Up1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btn_Up1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.btn_Up1, "btn_Up1");
            this.btn_Up1.ForeColor = System.Drawing.SystemColors.Control;
            this.btn_Up1.Name = "btn_Up1";
            this.btn_Up1.UseVisualStyleBackColor = true;
            this.btn_Up1.Click += new System.EventHandler(this.button1_Click);
            // 
            // btn_Down1
            // 
            this.btn_Down1.FlatAppearance.BorderSize = 0;
            this.btn_Down1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btn_Down1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.btn_Down1, "btn_Down1");
            this.btn_Down1.ForeColor = System.Drawing.SystemColors.Control;
            this.btn_Down1.Name = "btn_Down1";
            this.btn_Down1.UseVisualStyleBackColor = true;
            this.btn_Down1.Click += new System.EventHandler(this.button2_Click);
            // 
            // lbSourceComputerName
            // 
            resources.ApplyResources(this.lbSourceComputerName, "lbSourceComputerName");
            this.lbSourceComputerName.Name = "lbSourceComputerName";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // lbDate
            // 
            resources.ApplyResources(this.lbDate, "lbDate");
            this.lbDate.Name = "lbDate";
            // 
            // lbLevel
            // 
            resources.ApplyResources(this.lbLevel, "lbLevel");
            this.lbLevel.Name = "lbLevel";
            // 
            // lbImage
            // 
            this.lbImage.BackColor = System.Drawing.Color.Transparent;
            this.lbImage.ImageList = this.imageList1;
            resources.ApplyResources(this.lbImage, "lbImage");
            this.lbImage.Name = "lbImage";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Info.ico");
            this.imageList1.Images.SetKeyName(1, "Warning_Triangle.png");
            this.imageList1.Images.SetKeyName(2, "ErrorCircle.png");
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // btn_uptop
            // 
            this.btn_uptop.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btn_uptop.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.btn_uptop, "btn_uptop");
            this.btn_uptop.ForeColor = System.Drawing.SystemColors.Control;
            this.btn_uptop.Name = "btn_uptop";
            this.btn_uptop.UseVisualStyleBackColor = true;
            this.btn_uptop.Click += new System.EventHandler(this.button3_Click);
            // 
            // btn_downbottom
            // 
            this.btn_downbottom.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btn_downbottom.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.btn_downbottom, "btn_downbottom");
            this.btn_downbottom.ForeColor = System.Drawing.SystemColors.Control;
            this.btn_downbottom.Name = "btn_downbottom";
            this.btn_downbottom.UseVisualStyleBackColor = true;
            this.btn_downbottom.Click += new System.EventHandler(this.button4_Click);
            // 
            // lbDestinationComputerName
            // 
            resources.ApplyResources(this.lbDestinationComputerName, "lbDestinationComputerName");
            this.lbDestinationComputerName.Name = "lbDestinationComputerName";
            // 
            // lb_ErrorCode
            // 
            resources.ApplyResources(this.lb_ErrorCode, "lb_ErrorCode");
            this.lb_ErrorCode.Name = "lb_ErrorCode";
            // 
            // web_HtmlMessage
            // 
            resources.ApplyResources(this.web_HtmlMessage, "web_HtmlMessage");
            this.web_HtmlMessage.Name = "web_HtmlMessage";
            // 
            // MessageInfo
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.web_HtmlMessage);
            this.Controls.Add(this.lb_ErrorCode);
            this.Controls.Add(this.lbDestinationComputerName);
            this.Controls.Add(this.btn_downbottom);
            this.Controls.Add(this.btn_uptop);
            this.Controls.Add(this.lbImage);
            this.Controls.Add(this.lbLevel);
            this.Controls.Add(this.lbDate);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lbSourceComputerName);
            this.Controls.Add(this.btn_Down1);
            this.Controls.Add(this.btn_Up1);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Name = "MessageInfo";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MessageInfo_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btn_Up1;
        private System.Windows.Forms.Button btn_Down1;
        private System.Windows.Forms.Label lbSourceComputerName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lbDate;
        private System.Windows.Forms.Label lbLevel;
        private System.Windows.Forms.Label lbImage;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button btn_uptop;
        private System.Windows.Forms.Button btn_downbottom;
        private System.Windows.Forms.Label lbDestinationComputerName;
        private System.Windows.Forms.Label lb_ErrorCode;
        private CommonInterfaces.TextToHtmlWebControl web_HtmlMessage;
    }
}
