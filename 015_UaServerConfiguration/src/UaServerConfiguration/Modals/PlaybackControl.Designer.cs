namespace UaServerConfiguration.Modals
{
    partial class PlaybackControl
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
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.rb_TimestampCurrent = new System.Windows.Forms.RadioButton();
            this.rb_TimestampFile = new System.Windows.Forms.RadioButton();
            this.gb_Timestamp = new System.Windows.Forms.GroupBox();
            this.rb_timestampSubscription = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.lbl_Filestarttime = new System.Windows.Forms.Label();
            this.btn_PlayStop = new System.Windows.Forms.Button();
            this.lbl_Servername = new System.Windows.Forms.Label();
            this.lbl_NumberofItems = new System.Windows.Forms.Label();
            this.lbl_ServerProgid = new System.Windows.Forms.Label();
            this.lbl_PlaybackStatus = new System.Windows.Forms.Label();
            this.PlaybackStartPicker = new System.Windows.Forms.DateTimePicker();
            this.Btn_Reset = new System.Windows.Forms.Button();
            this.btn_Resetstarttime = new System.Windows.Forms.Button();
            this.tt_Tippy = new System.Windows.Forms.ToolTip(this.components);
            this.btn_Apply = new System.Windows.Forms.Button();
            this.gb_Timestamp.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "OPC Server details:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Name:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 57);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(63, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Program ID:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 79);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(86, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Number of items:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 101);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(54, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Start time:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 218);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(85, 13);
            this.label7.TabIndex = 6;
            this.label7.Text = "Playback status:";
            // 
            // rb_TimestampCurrent
            // 
            this.rb_TimestampCurrent.AutoSize = true;
            this.rb_TimestampCurrent.Location = new System.Drawing.Point(6, 40);
            this.rb_TimestampCurrent.Name = "rb_TimestampCurrent";
            this.rb_TimestampCurrent.Size = new System.Drawing.Size(130, 17);
            this.rb_TimestampCurrent.TabIndex = 7;
            this.rb_TimestampCurrent.Tag = Resources.Drivers.Timestamp.Current;
            this.rb_TimestampCurrent.Text = "Use current timestamp";
            this.rb_TimestampCurrent.UseVisualStyleBackColor = true;
            this.rb_TimestampCurrent.CheckedChanged += new System.EventHandler(this.rb_Timestamp_CheckedChanged);
            // 
            // rb_TimestampFile
            // 
            this.rb_TimestampFile.AutoSize = true;
            this.rb_TimestampFile.Checked = true;
            this.rb_TimestampFile.Location = new System.Drawing.Point(6, 17);
            this.rb_TimestampFile.Name = "rb_TimestampFile";
            this.rb_TimestampFile.Size = new System.Drawing.Size(133, 17);
            this.rb_TimestampFile.TabIndex = 8;
            this.rb_TimestampFile.TabStop = true;
            this.rb_TimestampFile.Tag = Resources.Drivers.Timestamp.Recorded;
            this.rb_TimestampFile.Text = "Use timestamp from file";
            this.rb_TimestampFile.UseVisualStyleBackColor = true;
            this.rb_TimestampFile.CheckedChanged += new System.EventHandler(this.rb_Timestamp_CheckedChanged);
            // 
            // gb_Timestamp
            // 
            this.gb_Timestamp.Controls.Add(this.rb_timestampSubscription);
            this.gb_Timestamp.Controls.Add(this.rb_TimestampCurrent);
            this.gb_Timestamp.Controls.Add(this.rb_TimestampFile);
            this.gb_Timestamp.Location = new System.Drawing.Point(15, 132);
            this.gb_Timestamp.Name = "gb_Timestamp";
            this.gb_Timestamp.Size = new System.Drawing.Size(196, 83);
            this.gb_Timestamp.TabIndex = 9;
            this.gb_Timestamp.TabStop = false;
            this.gb_Timestamp.Text = "OPC server timestamp";
            // 
            // rb_timestampSubscription
            // 
            this.rb_timestampSubscription.AutoSize = true;
            this.rb_timestampSubscription.Location = new System.Drawing.Point(6, 60);
            this.rb_timestampSubscription.Name = "rb_timestampSubscription";
            this.rb_timestampSubscription.Size = new System.Drawing.Size(148, 17);
            this.rb_timestampSubscription.TabIndex = 9;
            this.rb_timestampSubscription.Tag = Resources.Drivers.Timestamp.Subscription;
            this.rb_timestampSubscription.Text = "Use subcription timestamp";
            this.rb_timestampSubscription.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(217, 132);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(99, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Playback start time:";
            // 
            // lbl_Filestarttime
            // 
            this.lbl_Filestarttime.AutoSize = true;
            this.lbl_Filestarttime.Location = new System.Drawing.Point(116, 101);
            this.lbl_Filestarttime.Name = "lbl_Filestarttime";
            this.lbl_Filestarttime.Size = new System.Drawing.Size(94, 13);
            this.lbl_Filestarttime.TabIndex = 12;
            this.lbl_Filestarttime.Text = "Start Time from file";
            // 
            // btn_PlayStop
            // 
            this.btn_PlayStop.Location = new System.Drawing.Point(241, 244);
            this.btn_PlayStop.Name = "btn_PlayStop";
            this.btn_PlayStop.Size = new System.Drawing.Size(75, 23);
            this.btn_PlayStop.TabIndex = 13;
            this.btn_PlayStop.Text = "Stop";
            this.btn_PlayStop.UseVisualStyleBackColor = true;
            this.btn_PlayStop.Click += new System.EventHandler(this.btn_PlayStop_Click);
            // 
            // lbl_Servername
            // 
            this.lbl_Servername.AutoSize = true;
            this.lbl_Servername.Location = new System.Drawing.Point(116, 37);
            this.lbl_Servername.Name = "lbl_Servername";
            this.lbl_Servername.Size = new System.Drawing.Size(67, 13);
            this.lbl_Servername.TabIndex = 14;
            this.lbl_Servername.Text = "Server name";
            // 
            // lbl_NumberofItems
            // 
            this.lbl_NumberofItems.AutoSize = true;
            this.lbl_NumberofItems.Location = new System.Drawing.Point(116, 79);
            this.lbl_NumberofItems.Name = "lbl_NumberofItems";
            this.lbl_NumberofItems.Size = new System.Drawing.Size(126, 13);
            this.lbl_NumberofItems.TabIndex = 17;
            this.lbl_NumberofItems.Text = "number of items in the file";
            // 
            // lbl_ServerProgid
            // 
            this.lbl_ServerProgid.AutoSize = true;
            this.lbl_ServerProgid.Location = new System.Drawing.Point(116, 57);
            this.lbl_ServerProgid.Name = "lbl_ServerProgid";
            this.lbl_ServerProgid.Size = new System.Drawing.Size(40, 13);
            this.lbl_ServerProgid.TabIndex = 18;
            this.lbl_ServerProgid.Text = "ProgID";
            // 
            // lbl_PlaybackStatus
            // 
            this.lbl_PlaybackStatus.AutoSize = true;
            this.lbl_PlaybackStatus.Location = new System.Drawing.Point(103, 218);
            this.lbl_PlaybackStatus.Name = "lbl_PlaybackStatus";
            this.lbl_PlaybackStatus.Size = new System.Drawing.Size(65, 13);
            this.lbl_PlaybackStatus.TabIndex = 19;
            this.lbl_PlaybackStatus.Text = "Not running.";
            // 
            // PlaybackStartPicker
            // 
            this.PlaybackStartPicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.PlaybackStartPicker.Location = new System.Drawing.Point(220, 151);
            this.PlaybackStartPicker.Name = "PlaybackStartPicker";
            this.PlaybackStartPicker.ShowUpDown = true;
            this.PlaybackStartPicker.Size = new System.Drawing.Size(100, 20);
            this.PlaybackStartPicker.TabIndex = 20;
            this.PlaybackStartPicker.Value = new System.DateTime(2016, 8, 22, 0, 0, 0, 0);
            this.PlaybackStartPicker.Leave += new System.EventHandler(this.PlaybackStartPicker_Leave);
            // 
            // Btn_Reset
            // 
            this.Btn_Reset.Location = new System.Drawing.Point(326, 244);
            this.Btn_Reset.Name = "Btn_Reset";
            this.Btn_Reset.Size = new System.Drawing.Size(75, 23);
            this.Btn_Reset.TabIndex = 21;
            this.Btn_Reset.Text = "Reset";
            this.tt_Tippy.SetToolTip(this.Btn_Reset, "Resets the simulator to the start of the file OR the time set in the plyback start time");
            this.Btn_Reset.UseVisualStyleBackColor = true;
            this.Btn_Reset.Click += new System.EventHandler(this.Btn_Reset_Click);
            // 
            // btn_Resetstarttime
            // 
            this.btn_Resetstarttime.Location = new System.Drawing.Point(326, 149);
            this.btn_Resetstarttime.Name = "btn_Resetstarttime";
            this.btn_Resetstarttime.Size = new System.Drawing.Size(109, 23);
            this.btn_Resetstarttime.TabIndex = 22;
            this.btn_Resetstarttime.Text = "Reset to start of file";
            this.tt_Tippy.SetToolTip(this.btn_Resetstarttime, "Resets the start time to the start of the file");
            this.btn_Resetstarttime.UseVisualStyleBackColor = true;
            this.btn_Resetstarttime.Click += new System.EventHandler(this.btn_Resetstarttime_Click);
            // 
            // btn_Apply
            // 
            this.btn_Apply.Location = new System.Drawing.Point(408, 244);
            this.btn_Apply.Name = "btn_Apply";
            this.btn_Apply.Size = new System.Drawing.Size(75, 23);
            this.btn_Apply.TabIndex = 23;
            this.btn_Apply.Text = "Apply";
            this.btn_Apply.UseVisualStyleBackColor = true;
            this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
            // 
            // PlaybackControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(495, 279);
            this.Controls.Add(this.btn_Apply);
            this.Controls.Add(this.btn_Resetstarttime);
            this.Controls.Add(this.Btn_Reset);
            this.Controls.Add(this.PlaybackStartPicker);
            this.Controls.Add(this.lbl_PlaybackStatus);
            this.Controls.Add(this.lbl_ServerProgid);
            this.Controls.Add(this.lbl_NumberofItems);
            this.Controls.Add(this.lbl_Servername);
            this.Controls.Add(this.btn_PlayStop);
            this.Controls.Add(this.lbl_Filestarttime);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.gb_Timestamp);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "PlaybackControl";
            this.Text = "OPC Expert Playback Server";
            this.gb_Timestamp.ResumeLayout(false);
            this.gb_Timestamp.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.RadioButton rb_TimestampCurrent;
        private System.Windows.Forms.RadioButton rb_TimestampFile;
        private System.Windows.Forms.GroupBox gb_Timestamp;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lbl_Filestarttime;
        private System.Windows.Forms.Button btn_PlayStop;
        private System.Windows.Forms.Label lbl_Servername;
        private System.Windows.Forms.Label lbl_NumberofItems;
        private System.Windows.Forms.Label lbl_ServerProgid;
        private System.Windows.Forms.Label lbl_PlaybackStatus;
        private System.Windows.Forms.DateTimePicker PlaybackStartPicker;
        private System.Windows.Forms.Button Btn_Reset;
        private System.Windows.Forms.Button btn_Resetstarttime;
        private System.Windows.Forms.ToolTip tt_Tippy;
        private System.Windows.Forms.RadioButton rb_timestampSubscription;
        private System.Windows.Forms.Button btn_Apply;
    }
}
