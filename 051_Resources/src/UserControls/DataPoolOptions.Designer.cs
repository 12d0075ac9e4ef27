namespace Resources.UserControls
{
    partial class DataPoolOptions
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.nud_SubItemLimit = new System.Windows.Forms.NumericUpDown();
            this.cb_SubscriptionLimit = new System.Windows.Forms.CheckBox();
            this.cb_UseRateForSubName = new System.Windows.Forms.CheckBox();
            this.cb_fullyqualifiedpaths = new System.Windows.Forms.CheckBox();
            this.cb_killprocessbeforeconnect = new System.Windows.Forms.CheckBox();
            this.cb_killprocessondisconnect = new System.Windows.Forms.CheckBox();
            this.nud_BadQualityReconnectTries = new System.Windows.Forms.NumericUpDown();
            this.cb_BadQualityReconnectTries = new System.Windows.Forms.CheckBox();
            this.cb_NoBadQuality = new System.Windows.Forms.CheckBox();
            this.cb_RunUAServerStartSequence = new System.Windows.Forms.CheckBox();
            this.cb_ConnectOnStart = new System.Windows.Forms.CheckBox();
            this.gb_ConnectOnStart = new System.Windows.Forms.GroupBox();
            this.nud_ConnectOnStartDelayTime = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lbl_XiSeparator = new System.Windows.Forms.Label();
            this.cb_savecalculations = new System.Windows.Forms.CheckBox();
            this.cb_GetPropertiesOnUknownBrowse = new System.Windows.Forms.CheckBox();
            this.tb_DatapoolSeparator = new System.Windows.Forms.TextBox();
            this.cb_NoUpdateIfNoValChange = new System.Windows.Forms.CheckBox();
            this.cb_usestaticcache = new System.Windows.Forms.CheckBox();
            this.gb_XiBrowsetype = new System.Windows.Forms.GroupBox();
            this.cb_XiBrowseMQTT = new System.Windows.Forms.CheckBox();
            this.cb_BrowseXi = new System.Windows.Forms.CheckBox();
            this.cb_XiBrowseSQL = new System.Windows.Forms.CheckBox();
            this.cb_XiBrowseUA = new System.Windows.Forms.CheckBox();
            this.cb_XiBrowseAandE = new System.Windows.Forms.CheckBox();
            this.cb_XiBrowseHDA = new System.Windows.Forms.CheckBox();
            this.cb_XiBrowseDA = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_SubItemLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_BadQualityReconnectTries)).BeginInit();
            this.gb_ConnectOnStart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ConnectOnStartDelayTime)).BeginInit();
            this.gb_XiBrowsetype.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.nud_SubItemLimit);
            this.panel1.Controls.Add(this.cb_SubscriptionLimit);
            this.panel1.Controls.Add(this.cb_UseRateForSubName);
            this.panel1.Controls.Add(this.cb_fullyqualifiedpaths);
            this.panel1.Controls.Add(this.cb_killprocessbeforeconnect);
            this.panel1.Controls.Add(this.cb_killprocessondisconnect);
            this.panel1.Controls.Add(this.nud_BadQualityReconnectTries);
            this.panel1.Controls.Add(this.cb_BadQualityReconnectTries);
            this.panel1.Controls.Add(this.cb_NoBadQuality);
            this.panel1.Controls.Add(this.cb_RunUAServerStartSequence);
            this.panel1.Controls.Add(this.cb_ConnectOnStart);
            this.panel1.Controls.Add(this.gb_ConnectOnStart);
            this.panel1.Controls.Add(this.lbl_XiSeparator);
            this.panel1.Controls.Add(this.cb_savecalculations);
            this.panel1.Controls.Add(this.cb_GetPropertiesOnUknownBrowse);
            this.panel1.Controls.Add(this.tb_DatapoolSeparator);
            this.panel1.Controls.Add(this.cb_NoUpdateIfNoValChange);
            this.panel1.Controls.Add(this.cb_usestaticcache);
            this.panel1.Controls.Add(this.gb_XiBrowsetype);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(413, 288);
            this.panel1.TabIndex = 0;
            // 
            // nud_SubItemLimit
            // 
            this.nud_SubItemLimit.Enabled = false;
            this.nud_SubItemLimit.Location = new System.Drawing.Point(331, 235);
            this.nud_SubItemLimit.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nud_SubItemLimit.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nud_SubItemLimit.Name = "nud_SubItemLimit";
            this.nud_SubItemLimit.Size = new System.Drawing.Size(60, 20);
            this.nud_SubItemLimit.TabIndex = 52;
            this.nud_SubItemLimit.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_SubItemLimit.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // cb_SubscriptionLimit
            // 
            this.cb_SubscriptionLimit.AutoSize = true;
            this.cb_SubscriptionLimit.Location = new System.Drawing.Point(194, 236);
            this.cb_SubscriptionLimit.Name = "cb_SubscriptionLimit";
            this.cb_SubscriptionLimit.Size = new System.Drawing.Size(131, 17);
            this.cb_SubscriptionLimit.TabIndex = 53;
            this.cb_SubscriptionLimit.Text = "Subscription Item Limit";
            this.cb_SubscriptionLimit.UseVisualStyleBackColor = true;
            this.cb_SubscriptionLimit.CheckedChanged += new System.EventHandler(this.cb_SubscriptionLimit_CheckedChanged);
            // 
            // cb_UseRateForSubName
            // 
            this.cb_UseRateForSubName.AutoSize = true;
            this.cb_UseRateForSubName.Checked = true;
            this.cb_UseRateForSubName.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_UseRateForSubName.Location = new System.Drawing.Point(12, 218);
            this.cb_UseRateForSubName.Name = "cb_UseRateForSubName";
            this.cb_UseRateForSubName.Size = new System.Drawing.Size(163, 17);
            this.cb_UseRateForSubName.TabIndex = 51;
            this.cb_UseRateForSubName.Text = "Use Rate Subscription Name";
            this.cb_UseRateForSubName.UseVisualStyleBackColor = true;
            // 
            // cb_fullyqualifiedpaths
            // 
            this.cb_fullyqualifiedpaths.AutoSize = true;
            this.cb_fullyqualifiedpaths.Location = new System.Drawing.Point(12, 179);
            this.cb_fullyqualifiedpaths.Name = "cb_fullyqualifiedpaths";
            this.cb_fullyqualifiedpaths.Size = new System.Drawing.Size(169, 17);
            this.cb_fullyqualifiedpaths.TabIndex = 50;
            this.cb_fullyqualifiedpaths.Text = "Include browse path in item ID";
            this.cb_fullyqualifiedpaths.UseVisualStyleBackColor = true;
            // 
            // cb_killprocessbeforeconnect
            // 
            this.cb_killprocessbeforeconnect.AutoSize = true;
            this.cb_killprocessbeforeconnect.Location = new System.Drawing.Point(194, 179);
            this.cb_killprocessbeforeconnect.Name = "cb_killprocessbeforeconnect";
            this.cb_killprocessbeforeconnect.Size = new System.Drawing.Size(200, 17);
            this.cb_killprocessbeforeconnect.TabIndex = 49;
            this.cb_killprocessbeforeconnect.Text = "Kill server process before connection";
            this.cb_killprocessbeforeconnect.UseVisualStyleBackColor = true;
            // 
            // cb_killprocessondisconnect
            // 
            this.cb_killprocessondisconnect.AutoSize = true;
            this.cb_killprocessondisconnect.Location = new System.Drawing.Point(194, 196);
            this.cb_killprocessondisconnect.Name = "cb_killprocessondisconnect";
            this.cb_killprocessondisconnect.Size = new System.Drawing.Size(195, 17);
            this.cb_killprocessondisconnect.TabIndex = 48;
            this.cb_killprocessondisconnect.Text = "Kill server process on disconnection";
            this.cb_killprocessondisconnect.UseVisualStyleBackColor = true;
            // 
            // nud_BadQualityReconnectTries
            // 
            this.nud_BadQualityReconnectTries.Enabled = false;
            this.nud_BadQualityReconnectTries.Location = new System.Drawing.Point(140, 255);
            this.nud_BadQualityReconnectTries.Name = "nud_BadQualityReconnectTries";
            this.nud_BadQualityReconnectTries.Size = new System.Drawing.Size(37, 20);
            this.nud_BadQualityReconnectTries.TabIndex = 46;
            this.nud_BadQualityReconnectTries.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nud_BadQualityReconnectTries.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // cb_BadQualityReconnectTries
            // 
            this.cb_BadQualityReconnectTries.AutoSize = true;
            this.cb_BadQualityReconnectTries.Enabled = false;
            this.cb_BadQualityReconnectTries.Location = new System.Drawing.Point(12, 256);
            this.cb_BadQualityReconnectTries.Name = "cb_BadQualityReconnectTries";
            this.cb_BadQualityReconnectTries.Size = new System.Drawing.Size(286, 17);
            this.cb_BadQualityReconnectTries.TabIndex = 47;
            this.cb_BadQualityReconnectTries.Text = "Show bad quality after                reconnect attempts fail";
            this.cb_BadQualityReconnectTries.UseVisualStyleBackColor = true;
            // 
            // cb_NoBadQuality
            // 
            this.cb_NoBadQuality.AutoSize = true;
            this.cb_NoBadQuality.Location = new System.Drawing.Point(12, 238);
            this.cb_NoBadQuality.Name = "cb_NoBadQuality";
            this.cb_NoBadQuality.Size = new System.Drawing.Size(154, 17);
            this.cb_NoBadQuality.TabIndex = 45;
            this.cb_NoBadQuality.Text = "Ignore reconnecting quality";
            this.cb_NoBadQuality.UseVisualStyleBackColor = true;
            // 
            // cb_RunUAServerStartSequence
            // 
            this.cb_RunUAServerStartSequence.AutoSize = true;
            this.cb_RunUAServerStartSequence.Location = new System.Drawing.Point(194, 216);
            this.cb_RunUAServerStartSequence.Name = "cb_RunUAServerStartSequence";
            this.cb_RunUAServerStartSequence.Size = new System.Drawing.Size(143, 17);
            this.cb_RunUAServerStartSequence.TabIndex = 37;
            this.cb_RunUAServerStartSequence.Text = "Keep retrying failed items";
            this.cb_RunUAServerStartSequence.UseVisualStyleBackColor = true;
            // 
            // cb_ConnectOnStart
            // 
            this.cb_ConnectOnStart.AutoSize = true;
            this.cb_ConnectOnStart.Location = new System.Drawing.Point(194, 14);
            this.cb_ConnectOnStart.Name = "cb_ConnectOnStart";
            this.cb_ConnectOnStart.Size = new System.Drawing.Size(197, 17);
            this.cb_ConnectOnStart.TabIndex = 33;
            this.cb_ConnectOnStart.Text = "Connect to servers in cache on start";
            this.cb_ConnectOnStart.UseVisualStyleBackColor = true;
            // 
            // gb_ConnectOnStart
            // 
            this.gb_ConnectOnStart.Controls.Add(this.nud_ConnectOnStartDelayTime);
            this.gb_ConnectOnStart.Controls.Add(this.label6);
            this.gb_ConnectOnStart.Controls.Add(this.label5);
            this.gb_ConnectOnStart.Enabled = false;
            this.gb_ConnectOnStart.Location = new System.Drawing.Point(189, 15);
            this.gb_ConnectOnStart.Name = "gb_ConnectOnStart";
            this.gb_ConnectOnStart.Size = new System.Drawing.Size(206, 63);
            this.gb_ConnectOnStart.TabIndex = 35;
            this.gb_ConnectOnStart.TabStop = false;
            // 
            // nud_ConnectOnStartDelayTime
            // 
            this.nud_ConnectOnStartDelayTime.Location = new System.Drawing.Point(121, 21);
            this.nud_ConnectOnStartDelayTime.Name = "nud_ConnectOnStartDelayTime";
            this.nud_ConnectOnStartDelayTime.Size = new System.Drawing.Size(39, 20);
            this.nud_ConnectOnStartDelayTime.TabIndex = 18;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(21, 44);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(123, 13);
            this.label6.TabIndex = 20;
            this.label6.Text = "seconds on initial startup";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(21, 23);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(95, 13);
            this.label5.TabIndex = 19;
            this.label5.Text = "Delay connections";
            // 
            // lbl_XiSeparator
            // 
            this.lbl_XiSeparator.AutoSize = true;
            this.lbl_XiSeparator.Location = new System.Drawing.Point(9, 199);
            this.lbl_XiSeparator.Name = "lbl_XiSeparator";
            this.lbl_XiSeparator.Size = new System.Drawing.Size(88, 13);
            this.lbl_XiSeparator.TabIndex = 34;
            this.lbl_XiSeparator.Text = "Separator to use:";
            // 
            // cb_savecalculations
            // 
            this.cb_savecalculations.AutoSize = true;
            this.cb_savecalculations.Checked = true;
            this.cb_savecalculations.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_savecalculations.Location = new System.Drawing.Point(194, 134);
            this.cb_savecalculations.Name = "cb_savecalculations";
            this.cb_savecalculations.Size = new System.Drawing.Size(171, 17);
            this.cb_savecalculations.TabIndex = 31;
            this.cb_savecalculations.Text = "Save user defined calculations";
            this.cb_savecalculations.UseVisualStyleBackColor = true;
            // 
            // cb_GetPropertiesOnUknownBrowse
            // 
            this.cb_GetPropertiesOnUknownBrowse.Location = new System.Drawing.Point(194, 148);
            this.cb_GetPropertiesOnUknownBrowse.Name = "cb_GetPropertiesOnUknownBrowse";
            this.cb_GetPropertiesOnUknownBrowse.Size = new System.Drawing.Size(152, 36);
            this.cb_GetPropertiesOnUknownBrowse.TabIndex = 32;
            this.cb_GetPropertiesOnUknownBrowse.Text = "Get item properties when adding an unknown item";
            this.cb_GetPropertiesOnUknownBrowse.UseVisualStyleBackColor = true;
            // 
            // tb_DatapoolSeparator
            // 
            this.tb_DatapoolSeparator.Location = new System.Drawing.Point(112, 196);
            this.tb_DatapoolSeparator.Name = "tb_DatapoolSeparator";
            this.tb_DatapoolSeparator.Size = new System.Drawing.Size(50, 20);
            this.tb_DatapoolSeparator.TabIndex = 30;
            // 
            // cb_NoUpdateIfNoValChange
            // 
            this.cb_NoUpdateIfNoValChange.Location = new System.Drawing.Point(194, 101);
            this.cb_NoUpdateIfNoValChange.Name = "cb_NoUpdateIfNoValChange";
            this.cb_NoUpdateIfNoValChange.Size = new System.Drawing.Size(197, 33);
            this.cb_NoUpdateIfNoValChange.TabIndex = 29;
            this.cb_NoUpdateIfNoValChange.Text = "Only send updates when the value or quality changes (not timestamp)";
            this.cb_NoUpdateIfNoValChange.UseVisualStyleBackColor = true;
            // 
            // cb_usestaticcache
            // 
            this.cb_usestaticcache.AutoSize = true;
            this.cb_usestaticcache.Location = new System.Drawing.Point(194, 84);
            this.cb_usestaticcache.Name = "cb_usestaticcache";
            this.cb_usestaticcache.Size = new System.Drawing.Size(109, 17);
            this.cb_usestaticcache.TabIndex = 28;
            this.cb_usestaticcache.Text = "Use Static Cache";
            this.cb_usestaticcache.UseVisualStyleBackColor = true;
            // 
            // gb_XiBrowsetype
            // 
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseMQTT);
            this.gb_XiBrowsetype.Controls.Add(this.cb_BrowseXi);
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseSQL);
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseUA);
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseAandE);
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseHDA);
            this.gb_XiBrowsetype.Controls.Add(this.cb_XiBrowseDA);
            this.gb_XiBrowsetype.Location = new System.Drawing.Point(6, 15);
            this.gb_XiBrowsetype.Name = "gb_XiBrowsetype";
            this.gb_XiBrowsetype.Size = new System.Drawing.Size(177, 159);
            this.gb_XiBrowsetype.TabIndex = 27;
            this.gb_XiBrowsetype.TabStop = false;
            this.gb_XiBrowsetype.Text = "Data sources to show:";
            // 
            // cb_XiBrowseMQTT
            // 
            this.cb_XiBrowseMQTT.AutoSize = true;
            this.cb_XiBrowseMQTT.Checked = true;
            this.cb_XiBrowseMQTT.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_XiBrowseMQTT.Location = new System.Drawing.Point(6, 115);
            this.cb_XiBrowseMQTT.Name = "cb_XiBrowseMQTT";
            this.cb_XiBrowseMQTT.Size = new System.Drawing.Size(57, 17);
            this.cb_XiBrowseMQTT.TabIndex = 7;
            this.cb_XiBrowseMQTT.Text = "MQTT";
            this.cb_XiBrowseMQTT.UseVisualStyleBackColor = true;
            // 
            // cb_BrowseXi
            // 
            this.cb_BrowseXi.AutoSize = true;
            this.cb_BrowseXi.Location = new System.Drawing.Point(69, 119);
            this.cb_BrowseXi.Name = "cb_BrowseXi";
            this.cb_BrowseXi.Size = new System.Drawing.Size(95, 17);
            this.cb_BrowseXi.TabIndex = 6;
            this.cb_BrowseXi.Text = "OPC .NET (XI)";
            this.cb_BrowseXi.UseVisualStyleBackColor = true;
            this.cb_BrowseXi.Visible = false;
            // 
            // cb_XiBrowseSQL
            // 
            this.cb_XiBrowseSQL.AutoSize = true;
            this.cb_XiBrowseSQL.Location = new System.Drawing.Point(6, 138);
            this.cb_XiBrowseSQL.Name = "cb_XiBrowseSQL";
            this.cb_XiBrowseSQL.Size = new System.Drawing.Size(142, 17);
            this.cb_XiBrowseSQL.TabIndex = 5;
            this.cb_XiBrowseSQL.Text = "Microsoft SQL (MS SQL)";
            this.cb_XiBrowseSQL.UseVisualStyleBackColor = true;
            // 
            // cb_XiBrowseUA
            // 
            this.cb_XiBrowseUA.AutoSize = true;
            this.cb_XiBrowseUA.Checked = true;
            this.cb_XiBrowseUA.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_XiBrowseUA.Location = new System.Drawing.Point(6, 92);
            this.cb_XiBrowseUA.Name = "cb_XiBrowseUA";
            this.cb_XiBrowseUA.Size = new System.Drawing.Size(66, 17);
            this.cb_XiBrowseUA.TabIndex = 4;
            this.cb_XiBrowseUA.Text = "OPC UA";
            this.cb_XiBrowseUA.UseVisualStyleBackColor = true;
            // 
            // cb_XiBrowseAandE
            // 
            this.cb_XiBrowseAandE.AutoSize = true;
            this.cb_XiBrowseAandE.Location = new System.Drawing.Point(6, 69);
            this.cb_XiBrowseAandE.Name = "cb_XiBrowseAandE";
            this.cb_XiBrowseAandE.Size = new System.Drawing.Size(139, 17);
            this.cb_XiBrowseAandE.TabIndex = 2;
            this.cb_XiBrowseAandE.Text = "OPC Alarms and Events";
            this.cb_XiBrowseAandE.UseVisualStyleBackColor = true;
            // 
            // cb_XiBrowseHDA
            // 
            this.cb_XiBrowseHDA.AutoSize = true;
            this.cb_XiBrowseHDA.Location = new System.Drawing.Point(6, 44);
            this.cb_XiBrowseHDA.Name = "cb_XiBrowseHDA";
            this.cb_XiBrowseHDA.Size = new System.Drawing.Size(158, 17);
            this.cb_XiBrowseHDA.TabIndex = 1;
            this.cb_XiBrowseHDA.Text = "OPC Historical Data Access";
            this.cb_XiBrowseHDA.UseVisualStyleBackColor = true;
            // 
            // cb_XiBrowseDA
            // 
            this.cb_XiBrowseDA.AutoSize = true;
            this.cb_XiBrowseDA.Checked = true;
            this.cb_XiBrowseDA.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_XiBrowseDA.Location = new System.Drawing.Point(6, 19);
            this.cb_XiBrowseDA.Name = "cb_XiBrowseDA";
            this.cb_XiBrowseDA.Size = new System.Drawing.Size(112, 17);
            this.cb_XiBrowseDA.TabIndex = 0;
            this.cb_XiBrowseDA.Text = "OPC Data Access";
            this.cb_XiBrowseDA.UseVisualStyleBackColor = true;
            // 
            // DataPoolOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "DataPoolOptions";
            this.Size = new System.Drawing.Size(413, 288);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_SubItemLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_BadQualityReconnectTries)).EndInit();
            this.gb_ConnectOnStart.ResumeLayout(false);
            this.gb_ConnectOnStart.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_ConnectOnStartDelayTime)).EndInit();
            this.gb_XiBrowsetype.ResumeLayout(false);
            this.gb_XiBrowsetype.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox cb_RunUAServerStartSequence;
        private System.Windows.Forms.CheckBox cb_ConnectOnStart;
        private System.Windows.Forms.GroupBox gb_ConnectOnStart;
        private System.Windows.Forms.NumericUpDown nud_ConnectOnStartDelayTime;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lbl_XiSeparator;
        private System.Windows.Forms.CheckBox cb_savecalculations;
        private System.Windows.Forms.CheckBox cb_GetPropertiesOnUknownBrowse;
        private System.Windows.Forms.TextBox tb_DatapoolSeparator;
        private System.Windows.Forms.CheckBox cb_NoUpdateIfNoValChange;
        private System.Windows.Forms.CheckBox cb_usestaticcache;
        private System.Windows.Forms.GroupBox gb_XiBrowsetype;
        private System.Windows.Forms.CheckBox cb_BrowseXi;
        private System.Windows.Forms.CheckBox cb_XiBrowseSQL;
        private System.Windows.Forms.CheckBox cb_XiBrowseUA;
        private System.Windows.Forms.CheckBox cb_XiBrowseAandE;
        private System.Windows.Forms.CheckBox cb_XiBrowseHDA;
        private System.Windows.Forms.CheckBox cb_XiBrowseDA;
        private System.Windows.Forms.NumericUpDown nud_BadQualityReconnectTries;
        private System.Windows.Forms.CheckBox cb_BadQualityReconnectTries;
        private System.Windows.Forms.CheckBox cb_NoBadQuality;
        private System.Windows.Forms.CheckBox cb_XiBrowseMQTT;
        private System.Windows.Forms.CheckBox cb_killprocessbeforeconnect;
        private System.Windows.Forms.CheckBox cb_killprocessondisconnect;
        private System.Windows.Forms.CheckBox cb_fullyqualifiedpaths;
        private System.Windows.Forms.CheckBox cb_UseRateForSubName;
        private System.Windows.Forms.NumericUpDown nud_SubItemLimit;
        private System.Windows.Forms.CheckBox cb_SubscriptionLimit;
    }
}
