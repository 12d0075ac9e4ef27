/*
 * Fetches current-observation XML for two weather stations, shows each station's Fahrenheit
 * temperature and the difference between them, and writes those values to named links through an
 * OPC client and data link pair. Connecting creates OPCClientLink, and its Open call fills the
 * shared OPCDataLink field. Every read, write and send path checks that both fields are non-null
 * before using the service, and Disconnect sets them back to null. Each station has its own
 * parallel set of controls and methods, differing only in which controls they touch. Two 10-second
 * timers repeat fetch-then-send per station, and station IDs, link names and connector name
 * persist in application settings behind a dirty flag checked on exit.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using BRIDGEMASTERSERVICELib;

namespace GetTemperature
{
    /// <summary>
    /// Main window. Its state lives in its controls and the link fields, so each handler reads its
    /// inputs from the controls at the moment it runs rather than from cached values.
    /// </summary>
    public class Form1 : Form
    {
        public OPCClientLink BMCfg;
        /// <summary>
        /// Filled by reference in BMClient.Open and null whenever disconnected. While it is null,
        /// the read, write and send paths do nothing or report that they are not connected.
        /// </summary>
        public OPCDataLink BMData;
        /// <summary>
        /// Created on each Connect click, and closed and set to null by Disconnect. It must be
        /// non-null together with BMData before any value is read or written.
        /// </summary>
        public OPCClientLink BMClient;

        #region | Constructors/Destructors |

        /// <summary>
        /// Standard designer disposal. components owns the two timers, so they are released here
        /// when the form is disposed, including from the Exit menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        /// <summary>
        /// Dirty flag for the persisted settings. Edits to the link names, connector name and
        /// station IDs set it, LoadSettings and SaveSettings clear it, and the Exit menu reads it
        /// to decide whether to ask about saving.
        /// </summary>
        bool bNeedSave = false;
        #region |  Component Designer generated code  |

        /// <summary>
        /// Designer-built layout and event wiring. Both timers start disabled with a 10000 ms
        /// interval, and the station boxes accept at most 6 characters and upper-case themselves on
        /// Leave. The Link 2 send button is wired to button3_Click, so renaming a handler here must
        /// match the method name below.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutEventConfiguratorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.button1 = new System.Windows.Forms.Button();
            this.Temperature = new System.Windows.Forms.TextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.Temperature2 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtConnectorName = new System.Windows.Forms.TextBox();
            this.LinkName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.LinkName2 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.txtValue2 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtQuality = new System.Windows.Forms.TextBox();
            this.txtQuality2 = new System.Windows.Forms.TextBox();
            this.btnWrite1 = new System.Windows.Forms.Button();
            this.btnRead1 = new System.Windows.Forms.Button();
            this.btnWrite2 = new System.Windows.Forms.Button();
            this.btnRead2 = new System.Windows.Forms.Button();
            this.CkBoxIsASide = new System.Windows.Forms.CheckBox();
            this.CkBoxIsASide2 = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.Status = new System.Windows.Forms.TextBox();
            this.btnTimer2 = new System.Windows.Forms.Button();
            this.btnTimer = new System.Windows.Forms.Button();
            this.btnSendTemp2 = new System.Windows.Forms.Button();
            this.btnSendTemp1 = new System.Windows.Forms.Button();
            this.btnDisconnect = new System.Windows.Forms.Button();
            this.btnConnect = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.Station1 = new System.Windows.Forms.TextBox();
            this.Station2 = new System.Windows.Forms.TextBox();
            this.linkLabel2 = new System.Windows.Forms.LinkLabel();
            this.ckUseNOAATimestamps = new System.Windows.Forms.CheckBox();
            this.txtTimestamp = new System.Windows.Forms.TextBox();
            this.txtTimestamp2 = new System.Windows.Forms.TextBox();
            this.ckSendTS = new System.Windows.Forms.CheckBox();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(603, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(98, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(98, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutEventConfiguratorToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutEventConfiguratorToolStripMenuItem
            // 
            this.aboutEventConfiguratorToolStripMenuItem.Name = "aboutEventConfiguratorToolStripMenuItem";
            this.aboutEventConfiguratorToolStripMenuItem.Size = new System.Drawing.Size(210, 22);
            this.aboutEventConfiguratorToolStripMenuItem.Text = "About Get Temperatures..";
            this.aboutEventConfiguratorToolStripMenuItem.Click += new System.EventHandler(this.aboutEventConfiguratorToolStripMenuItem_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 257);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(216, 53);
            this.button1.TabIndex = 1;
            this.button1.Text = "Get Current Temp in  Akron, OH";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Temperature
            // 
            this.Temperature.BackColor = System.Drawing.Color.Black;
            this.Temperature.ForeColor = System.Drawing.Color.Lime;
            this.Temperature.Location = new System.Drawing.Point(250, 274);
            this.Temperature.Name = "Temperature";
            this.Temperature.Size = new System.Drawing.Size(50, 20);
            this.Temperature.TabIndex = 2;
            this.Temperature.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Temperature.TextChanged += new System.EventHandler(this.Temperature_TextChanged);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(12, 353);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(216, 53);
            this.button2.TabIndex = 3;
            this.button2.Text = "Get  Current Temp in Deadhorse, AK";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // Temperature2
            // 
            this.Temperature2.BackColor = System.Drawing.Color.Black;
            this.Temperature2.ForeColor = System.Drawing.Color.Red;
            this.Temperature2.Location = new System.Drawing.Point(250, 370);
            this.Temperature2.Name = "Temperature2";
            this.Temperature2.Size = new System.Drawing.Size(50, 20);
            this.Temperature2.TabIndex = 4;
            this.Temperature2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Temperature2.TextChanged += new System.EventHandler(this.Temperature2_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(246, 445);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(133, 24);
            this.label1.TabIndex = 5;
            this.label1.Text = "Difference is  ?";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Connector:";
            // 
            // txtConnectorName
            // 
            this.txtConnectorName.Location = new System.Drawing.Point(100, 46);
            this.txtConnectorName.Name = "txtConnectorName";
            this.txtConnectorName.Size = new System.Drawing.Size(163, 20);
            this.txtConnectorName.TabIndex = 7;
            this.txtConnectorName.Text = "Connector1";
            this.txtConnectorName.TextChanged += new System.EventHandler(this.txtConnectorName_TextChanged);
            // 
            // LinkName
            // 
            this.LinkName.Location = new System.Drawing.Point(12, 116);
            this.LinkName.Margin = new System.Windows.Forms.Padding(2);
            this.LinkName.Name = "LinkName";
            this.LinkName.Size = new System.Drawing.Size(143, 20);
            this.LinkName.TabIndex = 18;
            this.LinkName.Text = "Link1";
            this.LinkName.TextChanged += new System.EventHandler(this.LinkName_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(52, 91);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(61, 13);
            this.label3.TabIndex = 17;
            this.label3.Text = "Link Name:";
            // 
            // LinkName2
            // 
            this.LinkName2.Location = new System.Drawing.Point(13, 175);
            this.LinkName2.Margin = new System.Windows.Forms.Padding(2);
            this.LinkName2.Name = "LinkName2";
            this.LinkName2.Size = new System.Drawing.Size(142, 20);
            this.LinkName2.TabIndex = 23;
            this.LinkName2.Text = "Link2";
            this.LinkName2.TextChanged += new System.EventHandler(this.LinkName2_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(206, 91);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(37, 13);
            this.label4.TabIndex = 24;
            this.label4.Text = "Value:";
            // 
            // txtValue
            // 
            this.txtValue.Location = new System.Drawing.Point(169, 116);
            this.txtValue.Margin = new System.Windows.Forms.Padding(2);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(117, 20);
            this.txtValue.TabIndex = 25;
            // 
            // txtValue2
            // 
            this.txtValue2.Location = new System.Drawing.Point(169, 175);
            this.txtValue2.Margin = new System.Windows.Forms.Padding(2);
            this.txtValue2.Name = "txtValue2";
            this.txtValue2.Size = new System.Drawing.Size(117, 20);
            this.txtValue2.TabIndex = 26;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(323, 91);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(98, 13);
            this.label5.TabIndex = 27;
            this.label5.Text = "Quality/Timestamp:";
            // 
            // txtQuality
            // 
            this.txtQuality.Location = new System.Drawing.Point(300, 116);
            this.txtQuality.Margin = new System.Windows.Forms.Padding(2);
            this.txtQuality.Name = "txtQuality";
            this.txtQuality.Size = new System.Drawing.Size(146, 20);
            this.txtQuality.TabIndex = 28;
            // 
            // txtQuality2
            // 
            this.txtQuality2.Location = new System.Drawing.Point(300, 175);
            this.txtQuality2.Margin = new System.Windows.Forms.Padding(2);
            this.txtQuality2.Name = "txtQuality2";
            this.txtQuality2.Size = new System.Drawing.Size(146, 20);
            this.txtQuality2.TabIndex = 29;
            // 
            // btnWrite1
            // 
            this.btnWrite1.Location = new System.Drawing.Point(529, 108);
            this.btnWrite1.Margin = new System.Windows.Forms.Padding(2);
            this.btnWrite1.Name = "btnWrite1";
            this.btnWrite1.Size = new System.Drawing.Size(58, 28);
            this.btnWrite1.TabIndex = 31;
            this.btnWrite1.Text = "Write";
            this.btnWrite1.UseVisualStyleBackColor = true;
            this.btnWrite1.Click += new System.EventHandler(this.btnWrite1_Click);
            // 
            // btnRead1
            // 
            this.btnRead1.Location = new System.Drawing.Point(455, 108);
            this.btnRead1.Margin = new System.Windows.Forms.Padding(2);
            this.btnRead1.Name = "btnRead1";
            this.btnRead1.Size = new System.Drawing.Size(58, 28);
            this.btnRead1.TabIndex = 30;
            this.btnRead1.Text = "Read";
            this.btnRead1.UseVisualStyleBackColor = true;
            this.btnRead1.Click += new System.EventHandler(this.btnRead1_Click);
            // 
            // btnWrite2
            // 
            this.btnWrite2.Location = new System.Drawing.Point(529, 170);
            this.btnWrite2.Margin = new System.Windows.Forms.Padding(2);
            this.btnWrite2.Name = "btnWrite2";
            this.btnWrite2.Size = new System.Drawing.Size(58, 28);
            this.btnWrite2.TabIndex = 33;
            this.btnWrite2.Text = "Write";
            this.btnWrite2.UseVisualStyleBackColor = true;
            this.btnWrite2.Click += new System.EventHandler(this.btnWrite2_Click);
            // 
            // btnRead2
            // 
            this.btnRead2.Location = new System.Drawing.Point(455, 170);
            this.btnRead2.Margin = new System.Windows.Forms.Padding(2);
            this.btnRead2.Name = "btnRead2";
            this.btnRead2.Size = new System.Drawing.Size(58, 28);
            this.btnRead2.TabIndex = 32;
            this.btnRead2.Text = "Read";
            this.btnRead2.UseVisualStyleBackColor = true;
            this.btnRead2.Click += new System.EventHandler(this.btnRead2_Click);
            // 
            // CkBoxIsASide
            // 
            this.CkBoxIsASide.AutoSize = true;
            this.CkBoxIsASide.Checked = true;
            this.CkBoxIsASide.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CkBoxIsASide.Location = new System.Drawing.Point(460, 145);
            this.CkBoxIsASide.Margin = new System.Windows.Forms.Padding(2);
            this.CkBoxIsASide.Name = "CkBoxIsASide";
            this.CkBoxIsASide.Size = new System.Drawing.Size(133, 17);
            this.CkBoxIsASide.TabIndex = 35;
            this.CkBoxIsASide.Text = "Direct R/W to A Side?";
            this.CkBoxIsASide.UseVisualStyleBackColor = true;
            // 
            // CkBoxIsASide2
            // 
            this.CkBoxIsASide2.AutoSize = true;
            this.CkBoxIsASide2.Checked = true;
            this.CkBoxIsASide2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CkBoxIsASide2.Location = new System.Drawing.Point(460, 202);
            this.CkBoxIsASide2.Margin = new System.Windows.Forms.Padding(2);
            this.CkBoxIsASide2.Name = "CkBoxIsASide2";
            this.CkBoxIsASide2.Size = new System.Drawing.Size(133, 17);
            this.CkBoxIsASide2.TabIndex = 36;
            this.CkBoxIsASide2.Text = "Direct R/W to A Side?";
            this.CkBoxIsASide2.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(47, 505);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(40, 13);
            this.label6.TabIndex = 38;
            this.label6.Text = "Status:";
            // 
            // Status
            // 
            this.Status.Location = new System.Drawing.Point(91, 474);
            this.Status.Margin = new System.Windows.Forms.Padding(2);
            this.Status.Multiline = true;
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(447, 76);
            this.Status.TabIndex = 37;
            // 
            // btnTimer2
            // 
            this.btnTimer2.Image = global::GetTemperature.Properties.Resources.sync;
            this.btnTimer2.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnTimer2.Location = new System.Drawing.Point(457, 344);
            this.btnTimer2.Name = "btnTimer2";
            this.btnTimer2.Size = new System.Drawing.Size(113, 70);
            this.btnTimer2.TabIndex = 40;
            this.btnTimer2.Text = "Send every 10 seconds";
            this.btnTimer2.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnTimer2.UseVisualStyleBackColor = true;
            this.btnTimer2.Click += new System.EventHandler(this.btnTimer2_Click);
            // 
            // btnTimer
            // 
            this.btnTimer.Image = global::GetTemperature.Properties.Resources.sync;
            this.btnTimer.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnTimer.Location = new System.Drawing.Point(457, 250);
            this.btnTimer.Name = "btnTimer";
            this.btnTimer.Size = new System.Drawing.Size(113, 67);
            this.btnTimer.TabIndex = 39;
            this.btnTimer.Text = "Send every 10 seconds";
            this.btnTimer.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnTimer.UseVisualStyleBackColor = true;
            this.btnTimer.Click += new System.EventHandler(this.btnTimer_Click);
            // 
            // btnSendTemp2
            // 
            this.btnSendTemp2.Image = global::GetTemperature.Properties.Resources.red;
            this.btnSendTemp2.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnSendTemp2.Location = new System.Drawing.Point(323, 344);
            this.btnSendTemp2.Name = "btnSendTemp2";
            this.btnSendTemp2.Size = new System.Drawing.Size(115, 70);
            this.btnSendTemp2.TabIndex = 34;
            this.btnSendTemp2.Text = "Send Temperature to Link 2";
            this.btnSendTemp2.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnSendTemp2.UseVisualStyleBackColor = true;
            this.btnSendTemp2.Click += new System.EventHandler(this.button3_Click);
            // 
            // btnSendTemp1
            // 
            this.btnSendTemp1.Image = global::GetTemperature.Properties.Resources.green;
            this.btnSendTemp1.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnSendTemp1.Location = new System.Drawing.Point(323, 250);
            this.btnSendTemp1.Name = "btnSendTemp1";
            this.btnSendTemp1.Size = new System.Drawing.Size(115, 67);
            this.btnSendTemp1.TabIndex = 21;
            this.btnSendTemp1.Text = "Send Temperature to Link1";
            this.btnSendTemp1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnSendTemp1.UseVisualStyleBackColor = true;
            this.btnSendTemp1.Click += new System.EventHandler(this.btnSendTemp1_Click);
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Image = global::GetTemperature.Properties.Resources.cyber_rs_Network_Drive__Offline_;
            this.btnDisconnect.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnDisconnect.Location = new System.Drawing.Point(457, 31);
            this.btnDisconnect.Margin = new System.Windows.Forms.Padding(2);
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(113, 51);
            this.btnDisconnect.TabIndex = 14;
            this.btnDisconnect.Text = "Disconnect";
            this.btnDisconnect.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnDisconnect.UseVisualStyleBackColor = true;
            this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
            // 
            // btnConnect
            // 
            this.btnConnect.Image = global::GetTemperature.Properties.Resources.cyber_rs_Network_Drive;
            this.btnConnect.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnConnect.Location = new System.Drawing.Point(323, 31);
            this.btnConnect.Margin = new System.Windows.Forms.Padding(2);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(113, 51);
            this.btnConnect.TabIndex = 13;
            this.btnConnect.Text = "Connect";
            this.btnConnect.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 10000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 10000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(23, 324);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(194, 13);
            this.linkLabel1.TabIndex = 41;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Select State then enter XML Station ID:";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // Station1
            // 
            this.Station1.BackColor = System.Drawing.Color.Black;
            this.Station1.ForeColor = System.Drawing.Color.Lime;
            this.Station1.Location = new System.Drawing.Point(250, 320);
            this.Station1.MaxLength = 6;
            this.Station1.Name = "Station1";
            this.Station1.Size = new System.Drawing.Size(50, 20);
            this.Station1.TabIndex = 42;
            this.Station1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Station1.TextChanged += new System.EventHandler(this.Station1_TextChanged);
            this.Station1.Leave += new System.EventHandler(this.Station1_Leave);
            // 
            // Station2
            // 
            this.Station2.BackColor = System.Drawing.Color.Black;
            this.Station2.ForeColor = System.Drawing.Color.Red;
            this.Station2.Location = new System.Drawing.Point(250, 416);
            this.Station2.MaxLength = 6;
            this.Station2.Name = "Station2";
            this.Station2.Size = new System.Drawing.Size(50, 20);
            this.Station2.TabIndex = 44;
            this.Station2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Station2.TextChanged += new System.EventHandler(this.Station2_TextChanged);
            this.Station2.Leave += new System.EventHandler(this.Station2_Leave);
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.Location = new System.Drawing.Point(24, 420);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new System.Drawing.Size(194, 13);
            this.linkLabel2.TabIndex = 43;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "Select State then enter XML Station ID:";
            this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // ckUseNOAATimestamps
            // 
            this.ckUseNOAATimestamps.AutoSize = true;
            this.ckUseNOAATimestamps.Location = new System.Drawing.Point(17, 208);
            this.ckUseNOAATimestamps.Name = "ckUseNOAATimestamps";
            this.ckUseNOAATimestamps.Size = new System.Drawing.Size(200, 17);
            this.ckUseNOAATimestamps.TabIndex = 45;
            this.ckUseNOAATimestamps.Text = "Read values with NOAA Timestamps";
            this.ckUseNOAATimestamps.UseVisualStyleBackColor = true;
            // 
            // txtTimestamp
            // 
            this.txtTimestamp.Location = new System.Drawing.Point(300, 145);
            this.txtTimestamp.Margin = new System.Windows.Forms.Padding(2);
            this.txtTimestamp.Name = "txtTimestamp";
            this.txtTimestamp.Size = new System.Drawing.Size(146, 20);
            this.txtTimestamp.TabIndex = 62;
            // 
            // txtTimestamp2
            // 
            this.txtTimestamp2.Location = new System.Drawing.Point(300, 204);
            this.txtTimestamp2.Margin = new System.Windows.Forms.Padding(2);
            this.txtTimestamp2.Name = "txtTimestamp2";
            this.txtTimestamp2.Size = new System.Drawing.Size(146, 20);
            this.txtTimestamp2.TabIndex = 63;
            // 
            // ckSendTS
            // 
            this.ckSendTS.AutoSize = true;
            this.ckSendTS.Location = new System.Drawing.Point(17, 230);
            this.ckSendTS.Name = "ckSendTS";
            this.ckSendTS.Size = new System.Drawing.Size(379, 17);
            this.ckSendTS.TabIndex = 64;
            this.ckSendTS.Text = "Send Values using above timestamps (assumes Server supports OPC V3.0)";
            this.ckSendTS.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(603, 558);
            this.Controls.Add(this.ckSendTS);
            this.Controls.Add(this.txtTimestamp2);
            this.Controls.Add(this.txtTimestamp);
            this.Controls.Add(this.ckUseNOAATimestamps);
            this.Controls.Add(this.Station2);
            this.Controls.Add(this.linkLabel2);
            this.Controls.Add(this.Station1);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.btnTimer2);
            this.Controls.Add(this.btnTimer);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.Status);
            this.Controls.Add(this.CkBoxIsASide2);
            this.Controls.Add(this.CkBoxIsASide);
            this.Controls.Add(this.btnSendTemp2);
            this.Controls.Add(this.btnWrite2);
            this.Controls.Add(this.btnRead2);
            this.Controls.Add(this.btnWrite1);
            this.Controls.Add(this.btnRead1);
            this.Controls.Add(this.txtQuality2);
            this.Controls.Add(this.txtQuality);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtValue2);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.LinkName2);
            this.Controls.Add(this.btnSendTemp1);
            this.Controls.Add(this.LinkName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnDisconnect);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.txtConnectorName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.Temperature2);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.Temperature);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "Get Temperatures- BridgeMaster API Test";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutEventConfiguratorToolStripMenuItem;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox Temperature;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox Temperature2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtConnectorName;
        internal System.Windows.Forms.Button btnDisconnect;
        internal System.Windows.Forms.Button btnConnect;
        internal System.Windows.Forms.TextBox LinkName;
        internal System.Windows.Forms.Label label3;
        internal System.Windows.Forms.Button btnSendTemp1;
        internal System.Windows.Forms.TextBox LinkName2;
        internal System.Windows.Forms.Label label4;
        internal System.Windows.Forms.TextBox txtValue;
        internal System.Windows.Forms.TextBox txtValue2;
        internal System.Windows.Forms.Label label5;
        internal System.Windows.Forms.TextBox txtQuality;
        internal System.Windows.Forms.TextBox txtQuality2;
        internal System.Windows.Forms.Button btnWrite1;
        internal System.Windows.Forms.Button btnRead1;
        internal System.Windows.Forms.Button btnWrite2;
        internal System.Windows.Forms.Button btnRead2;
        internal System.Windows.Forms.Button btnSendTemp2;
        internal System.Windows.Forms.CheckBox CkBoxIsASide;
        internal System.Windows.Forms.CheckBox CkBoxIsASide2;
        internal System.Windows.Forms.Label label6;
        internal System.Windows.Forms.TextBox Status;
        private System.Windows.Forms.Button btnTimer;
        private System.Windows.Forms.Button btnTimer2;
        /// <summary>
        /// Raises timer1_Tick (fetch, then send for station 1) every 10 seconds while enabled. It
        /// is switched through Timer1Start, Timer1Stop and ResetWhenNoConnection.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.TextBox Station1;
        private System.Windows.Forms.TextBox Station2;
        private System.Windows.Forms.LinkLabel linkLabel2;
        /// <summary>
        /// When checked, GetTemp1 and GetTemp2 also parse the observation_time_rfc822 element into
        /// the two timestamp boxes.
        /// </summary>
        private CheckBox ckUseNOAATimestamps;
        internal TextBox txtTimestamp;
        internal TextBox txtTimestamp2;
        /// <summary>
        /// Shared by both links. When checked, the send and write paths take their timestamp from
        /// the timestamp box, and WriteValue calls WriteValueWithTS instead of WriteValue.
        /// </summary>
        private CheckBox ckSendTS;

        #region | Variables & Constructors |

        /// <summary>
        /// Container for the designer components, namely the two timers. Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public Form1()
		{
			// Must run before any handler, because every method reads or writes the controls it
			// creates.
			InitializeComponent();
		}

		#endregion
        #region |  Private Procedures  |

        /// <summary>
        /// Copies the persisted settings into the controls. Each assignment that changes a box
        /// fires its TextChanged handler, which sets bNeedSave, so the flag is cleared last.
        /// Clearing it earlier would make a freshly loaded form ask to save on exit.
        /// </summary>
        private void LoadSettings()
        {
            LinkName.Text = Properties.Settings.Default.LinkName1;
            LinkName2.Text = Properties.Settings.Default.LinkName2;
            txtConnectorName.Text = Properties.Settings.Default.Connector;
            Station1.Text = Properties.Settings.Default.Station1;
            Station2.Text = Properties.Settings.Default.Station2;
            this.bNeedSave = false;
        }
        /// <summary>
        /// Copies the five control values back into the settings and persists them with Save, then
        /// clears the dirty flag. The Save menu and the Yes answer of the exit prompt both come
        /// through here.
        /// </summary>
        private void SaveSettings()
        {
            Properties.Settings.Default.LinkName1 = LinkName.Text;
            Properties.Settings.Default.LinkName2 = LinkName2.Text;
            Properties.Settings.Default.Connector = txtConnectorName.Text;
            Properties.Settings.Default.Station1 = Station1.Text;
            Properties.Settings.Default.Station2 = Station2.Text;
            Properties.Settings.Default.Save();
            this.bNeedSave = false;
        }
       
        /// <summary>
        /// Upper-cases the station ID before fetching, so the ID formatted into the URL has the
        /// same form the Leave handler gives it. Exceptions reaching this catch come from building
        /// the URL or loading the document. GetTemp1 handles element and parse errors itself.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                Station1.Text = Station1.Text.ToUpper();
                GetTemp1();
            }
            catch (Exception ex)
            {
                this.Status.Text = "Cannot get temperature at Station ID1! Verify your network is connected to the internet!";
                this.Status.Text += System.Environment.NewLine + ex.Message;
            }

        }
        /// <summary>
        /// Fetches station 1's XML and fills the temperature box, the button caption and,
        /// optionally, the timestamp box. An empty station ID falls back to KCAK, and
        /// StationUrlFormat needs a {0} placeholder for the ID. Load sits outside the try, so URL
        /// and fetch errors propagate to the caller. Parse errors are only reported in Status, and
        /// the temperature box then keeps its previous value.
        /// </summary>
        private void GetTemp1()
        {
            XmlDocument _document = new XmlDocument();
            // With no resolver, external resources the document refers to, such as a DTD, are not
            // fetched during Load.
            _document.XmlResolver = null;
            if (String.IsNullOrEmpty(this.Station1.Text))
                this.Station1.Text = "KCAK";

            string XML_PATH_FORMAT = Properties.Settings.Default.StationUrlFormat;
            // Example: the station ID "KCAK" replaces {0} in the configured format to give the
            // address passed to Load.
            string xmlPath = string.Format(XML_PATH_FORMAT, Station1.Text);
            _document.Load(xmlPath);

            try
            {
                // GetElementsByTagName searches the whole document, so only the first temp_f
                // element counts. A missing element leaves Temperature unchanged.
                XmlNodeList nodes = _document.GetElementsByTagName("temp_f");

                if (nodes.Count > 0)
                {
                    // Parsed with invariant culture, so "41.0" gives 41. The number is then shown
                    // in the current culture, which is the culture GetDiff, IsNumeric and
                    // Convert.ToSingle later read it back with.
                    float tempF = float.Parse(nodes.Item(0).InnerText, CultureInfo.InvariantCulture);
                    Temperature.Text = tempF.ToString();
                }
                // Recomputed after every fetch so the label always reflects the newest pair of
                // readings.
                this.GetDiff();

                // Renames button1 from the feed's location text on each successful fetch.
                XmlNodeList locationNodes = _document.GetElementsByTagName("location");
                if (locationNodes.Count > 0)
                {
                    string Location = locationNodes.Item(0).InnerText;
                    button1.Text = "Get Current Temp at " + Location;
                }

                // The timestamp box is refreshed only when the checkbox is on. Otherwise it keeps
                // whatever was typed or fetched before.
                if (this.ckUseNOAATimestamps.Checked)
                {
                    XmlNodeList tsnodes = _document.GetElementsByTagName("observation_time_rfc822");
                    if (tsnodes.Count > 0)
                    {
                        string observed = tsnodes.Item(0).InnerText;
                        // The pattern reads the day name, day, month abbreviation, year and time,
                        // then an offset written as signed hours followed by a literal "00", so
                        // "-0500" is read as -05. The offset is applied, giving a local time. Text
                        // that does not match makes ParseExact throw, and the catch below shows
                        // the message.
                        DateTime ts = DateTime.ParseExact(observed, "ddd, dd MMM yyyy HH:mm:ss zz00", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                        // The send and write paths parse this text back when ckSendTS is checked.
                        this.txtTimestamp.Text = ts.ToString(CultureInfo.InvariantCulture);
                    }
                }


            }
            catch (Exception ex)
            {
                // Reports element and parse failures without rethrowing, so callers such as
                // timer1_Tick continue as if the fetch succeeded.
                this.Status.Text = ex.Message;

            }
        }
        /// <summary>
        /// Same flow as button1_Click, for the second station.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                Station2.Text = Station2.Text.ToUpper();
                GetTemp2();
            }
            catch (Exception ex)
            {
                this.Status.Text = "Cannot get temperature at Station ID2! Verify your network is connected to the internet!";
                this.Status.Text += System.Environment.NewLine + ex.Message;
            }

        }

        /// <summary>
        /// Mirror of GetTemp1 for station 2. It defaults the ID to PASC and fills Temperature2,
        /// button2 and txtTimestamp2.
        /// </summary>
        private void GetTemp2()
        {
            XmlDocument _document = new XmlDocument();
            _document.XmlResolver = null;
            if (String.IsNullOrEmpty(this.Station2.Text))
                this.Station2.Text = "PASC";

            string XML_PATH_FORMAT = Properties.Settings.Default.StationUrlFormat;
            string xmlPath = string.Format(XML_PATH_FORMAT, Station2.Text);
            _document.Load(xmlPath);

            try
            {
                XmlNodeList nodes = _document.GetElementsByTagName("temp_f");

                if (nodes.Count > 0)
                {
                    float tempF = float.Parse(nodes.Item(0).InnerText, CultureInfo.InvariantCulture);
                    Temperature2.Text = tempF.ToString();
                }
                // GetTemp1 and GetTemp2 both call GetDiff, so whichever runs second produces the
                // difference for the latest pair.
                this.GetDiff();

                XmlNodeList locationNodes = _document.GetElementsByTagName("location");
                if (locationNodes.Count > 0)
                {
                    string Location = locationNodes.Item(0).InnerText;
                    button2.Text = "Get Current Temp at " + Location;
                }

                if (this.ckUseNOAATimestamps.Checked)
                {
                    XmlNodeList tsnodes = _document.GetElementsByTagName("observation_time_rfc822");
                    if (tsnodes.Count > 0)
                    {
                        string observed = tsnodes.Item(0).InnerText;
                        DateTime ts = DateTime.ParseExact(observed, "ddd, dd MMM yyyy HH:mm:ss zz00", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                        this.txtTimestamp2.Text = ts.ToString(CultureInfo.InvariantCulture);
                    }
                }

            }
            catch (Exception ex)
            {
                this.Status.Text = ex.Message;

            }
        }

        private void GetDiff()
        {
            if (Temperature.Text.ToString().Length > 0 && Temperature2.Text.ToString().Length > 0)
            {
                double diff = Convert.ToDouble(Temperature.Text) - Convert.ToDouble(Temperature2.Text);
                string diffdiffShow = String.Format("Temp Difference is {0} degrees F!", Convert.ToString(diff));
                //if there is a difference of 40 degrees or more between the locations...
                if (diff >= 40)
                    diffdiffShow = diffdiffShow + " Brrrr...";
                label1.Text = diffdiffShow;
            }
        }
        private void btnSendTemp1_Click(object sender, EventArgs e)
        {
            // SendTemp1 reports its own outcome in Status.
            this.SendTemp1();
        }
        /// <summary>
        /// Writes station 1's temperature to the link named in LinkName with quality GOOD. A blank
        /// link name or temperature only sets a prompt in Status. With no client or data link,
        /// nothing happens and Status is left as it was. The value actually sent is echoed into
        /// txtValue, so the manual Read/Write row shows it.
        /// </summary>
        private void SendTemp1()
        {
            string linkName = null;
            bool isASide = this.CkBoxIsASide.Checked;
            // Trimming the box itself means the trimmed name is also what gets saved and shown on
            // the send button.
            LinkName.Text = LinkName.Text.Trim();
            if (LinkName.Text.Length < 1)
            {
                Status.Text = "Please enter a Tag/LinkName";
            }
            else
            {
                Temperature.Text = Temperature.Text.Trim();

                if (Temperature.Text.Length < 1)
                {
                    Status.Text = "Please get the temperature first!";
                }
                else
                {
                    try
                    {
                        linkName = LinkName.Text.Trim();

                        if (BMClient != null)
                        {
                            if (this.BMData != null)
                            {
                                object vData = null;
                                // Numeric text is sent as a float, so "41" becomes 41f. Anything
                                // else is sent as the string itself.
                                if (IsNumeric(Temperature.Text))
                                {
                                    vData = Convert.ToSingle(Temperature.Text);
                                }
                                else
                                {
                                    vData = Temperature.Text;
                                }
                                this.txtValue.Text = vData.ToString();
                                // Defaults to now. With ckSendTS checked, a parseable txtTimestamp
                                // replaces it. An unparseable one is ignored silently, leaving the
                                // current time.
                                DateTime ts = DateTime.Now;
                                if (this.ckSendTS.Checked)
                                {
                                    try
                                    {
                                        ts = DateTime.Parse(this.txtTimestamp.Text);
                                    }
                                    catch { }
                                }
                                // WriteValue maps "GOOD" to OPC quality 0xC0 and handles and
                                // reports its own exceptions.
                                WriteValue(linkName, vData, "GOOD", ts, isASide);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Status.Text = ex.Message;
                    }
                }
            }
        }
        private void button3_Click(object sender, EventArgs e)
        {
            // Handler for the Link 2 send button, wired under this name in InitializeComponent.
            this.SendTemp2();
        }
        /// <summary>
        /// Mirror of SendTemp1 for link 2, using Temperature2, LinkName2, CkBoxIsASide2, txtValue2
        /// and txtTimestamp2. Its catch also inspects the exception's HRESULT.
        /// </summary>
        private void SendTemp2()
        {
            string linkName = null;
            bool isASide = this.CkBoxIsASide2.Checked;
            LinkName2.Text = LinkName2.Text.Trim();
            if (LinkName2.Text.Length < 1)
            {
                Status.Text = "Please enter a Tag/LinkName";
            }
            else
            {
                Temperature2.Text = Temperature2.Text.Trim();

                if (Temperature2.Text.Length < 1)
                {
                    Status.Text = "Please get the temperature first!";
                }
                else
                {
                    try
                    {
                        linkName = LinkName2.Text.Trim();

                        if (BMClient != null)
                        {
                            if (this.BMData != null)
                            {
                                object vData = null;
                                if (IsNumeric(Temperature2.Text))
                                {
                                    vData = Convert.ToSingle(Temperature2.Text);
                                }
                                else
                                {
                                    vData = Temperature2.Text;
                                }
                                this.txtValue2.Text = vData.ToString();
                                DateTime ts = DateTime.Now;
                                if (this.ckSendTS.Checked)
                                {
                                    try
                                    {
                                        ts = DateTime.Parse(this.txtTimestamp2.Text);
                                    }
                                    catch { }
                                }
                                WriteValue(linkName, vData, "GOOD", ts, isASide);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Status.Text = ex.Message;
                        // GetHRForException gives the HRESULT carried by the exception. On
                        // 0x800706BA the link is torn down and both timers stop, so they do not
                        // keep sending every 10 seconds.
                        int hr = System.Runtime.InteropServices.Marshal.GetHRForException(ex);
                        if (hr == unchecked((int)0x800706BA))
                        {
                            this.Disconnect();
                            this.Timer1Stop();
                            this.Timer2Stop();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Connects in three steps: create the client, Open it with the connector name (which fills
        /// BMData by reference), then call BMData.Connect until IsConnected. Up to 50 attempts run
        /// 500 ms apart on the UI thread, so together with the initial 2000 ms pause a failing
        /// connect blocks for roughly 27 seconds plus the time of the calls.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            try
            {
                this.BMClient = new OPCClientLink();
                if (BMClient != null)
                {
                    System.Threading.Thread.Sleep(2000);
                    string login = "User";
                    string password = "pwd";

                    int hr = 0;
                    // Open returns 0 on success. Any other value is shown in Status, and the
                    // method returns without changing the buttons.
                    hr = this.BMClient.Open(login, password, this.txtConnectorName.Text, ref this.BMData);
                    if (hr != 0)
                    {
                        Status.Text = "Could not connect to BridgeMaster Service! Error: " + hr.ToString();
                        Status.Update();
                        return;
                    }
                    else
                    {
                        if (this.BMData != null)
                        {
                            int retries = 50;

                            Status.Text = "Attempting connection to BridgeMaster Service";
                            // Update repaints the box immediately. The message loop is blocked
                            // during the loop, so without it the progress dots would not appear.
                            Status.Update();
                            for (; ; )
                            {
                                // IsConnected is tested before each Connect, so an
                                // already-connected link leaves at once. retries reaches 0 after
                                // 50 Connect calls.
                                if (this.BMData.IsConnected || retries <= 0)
                                    break;

                                Status.Text += ".";
                                Status.Update();
                                retries--;
                                hr = this.BMData.Connect();
                                System.Threading.Thread.Sleep(500);
                            }

                            // On success, the read, write and timer buttons are enabled. Both
                            // links are then read at once, so the value and quality boxes show the
                            // server's current state.
                            if (this.BMData.IsConnected)
                            {
                                this.Status.Text = "Connected to <" + this.BMData.ConnectionName + ">";

                                btnConnect.Enabled = false;
                                txtConnectorName.Enabled = false;
                                btnDisconnect.Enabled = true;
                                btnRead1.Enabled = true;
                                btnWrite1.Enabled = true;
                                btnRead2.Enabled = true;
                                btnWrite2.Enabled = true;
                                btnTimer.Enabled = true;
                                btnTimer2.Enabled = true;
                                this.Read1();
                                this.Read2();
                            }
                            else
                            {
                                // ConnectionName is still read from the data link here, so it is
                                // shown even when the connection timed out.
                                this.Status.Text = "Timed-out, could not Connect to <" + this.BMData.ConnectionName + ">";

                            }
                            // Runs on both outcomes. It enables the send and timer buttons only
                            // when a temperature has been fetched and the link is connected, so
                            // btnTimer enabled above is disabled again until a temperature exists.
                            this.CheckSendTemp1();
                            this.CheckSendTemp2();
                        }
                    }

                }
                else
                {
                    Status.Text = "No Connection";
                    btnConnect.Enabled = true;
                    txtConnectorName.Enabled = true;
                    btnDisconnect.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // Failures creating or calling the COM objects re-enable Connect and disable
                // Disconnect.
                Status.Text = ex.Message;
                btnConnect.Enabled = true;
                btnDisconnect.Enabled = false;
            }
        }
        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            this.Disconnect();
        }
        /// <summary>
        /// Tears down the data link first, then closes the client under the connector name.
        /// txtConnectorName is disabled while connected, so this is the name that was passed to
        /// Open. Each field is handled independently, so a client left without a data link is also
        /// closed.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                if (this.BMData != null)
                {
                    this.BMData.Disconnect();
                    // Set to null right after Disconnect, so a later failure in Close still leaves
                    // the data link cleared.
                    this.BMData = null;
                    Status.Text = "Disconnected";
                    btnConnect.Enabled = true;
                    txtConnectorName.Enabled = true;
                    btnDisconnect.Enabled = false;
                }
                if (this.BMClient != null)
                {
                    this.BMClient.Close(this.txtConnectorName.Text);
                    this.BMClient = null;
                    Status.Text = "Disconnected!";
                    btnConnect.Enabled = true;
                    txtConnectorName.Enabled = true;
                    btnDisconnect.Enabled = false;
                }
                this.CheckSendTemp1();
                this.CheckSendTemp2();
            }
            catch
            {
                // Whichever call threw, both fields are cleared, so the form does not keep a link
                // it could not close.
                this.BMData = null;
                this.BMClient = null;
                this.Status.Text = this.Status.Text + System.Environment.NewLine + "Disconnected!";
                btnConnect.Enabled = true;
                txtConnectorName.Enabled = true;
                btnDisconnect.Enabled = false;
            }
            // Runs on every path, disabling all read, write, send and timer controls and stopping
            // both timers.
            this.ResetWhenNoConnection();
        }
        /// <summary>
        /// True only when the data link exists and reports itself connected. An exception from the
        /// COM property counts as not connected, so the button-gating callers never throw from
        /// here.
        /// </summary>
        private bool IsConnected()
        {
            bool bResult = false;
            try
            {
                if (this.BMData != null)
                {
                    if (this.BMData.IsConnected)
                        bResult = true;
                }
            }
            catch
            {
                bResult = false;
            }
            return bResult;
        }
        private void btnRead1_Click(object sender, EventArgs e)
        {
            this.Read1();
        }
        /// <summary>
        /// Reads link 1 into txtValue and txtQuality, using the A-side checkbox. A blank name moves
        /// focus to the link box and stops. Called by the Read button and right after connecting.
        /// </summary>
        private void Read1()
        {
            try
            {
                LinkName.Text = LinkName.Text.Trim();

                if (LinkName.Text.Length < 1)
                {
                    Status.Text = "Please enter a TagMap/LinkName";
                    LinkName.Focus();
                    return;
                }

                this.ReadValue(LinkName.Text, CkBoxIsASide.Checked, ref this.txtValue, ref this.txtQuality);
            }
            catch (Exception ex)
            {
                Status.Text = ex.Message;
            }

        }
    

        /// <summary>
        /// Reads one link through BMData.ReadValue, which fills the value and an integer OPC
        /// quality by reference. The text boxes are passed by ref, but only their Text is set. On
        /// success the value's ToString, or "Nothing" for a null value, and the quality text go
        /// into the boxes. Known failure codes get the messages below, and any other is shown as a
        /// number.
        /// </summary>
        private void ReadValue(string linkName, bool isASide, ref TextBox txtBoxVal, ref TextBox txtBoxQual)
        {

            // Placeholder only; the ref argument of BMData.ReadValue replaces it.
            object wData = new object();
            int opcQual = 0;
            int hr = 0;
            bool OnASide = isASide;
            try
            {
                linkName = linkName.Trim();
                if (linkName.Length < 1)
                    return;


                if (BMClient != null)
                {
                    if (this.BMData != null)
                    {
                        hr = this.BMData.ReadValue(linkName, OnASide, ref wData, ref opcQual);
                        if (hr == 0)
                        {
                            if (wData != null)
                            {
                                txtBoxVal.Text = wData.ToString();
                            }
                            else
                            {
                                txtBoxVal.Text = "Nothing";
                            }
                            // Turns the integer quality into display text, for example the value a
                            // GOOD write stores.
                            OPCGlobals.Quality qual = new OPCGlobals.Quality();
                            txtBoxQual.Text = qual.GetQualityString(opcQual);

                            Status.Text = "Function completely successfully";
                        }
                        else
                        {
                            // Non-zero codes are matched against the three known values, and
                            // anything else is shown as its signed integer.
                            if (hr == unchecked((int)0xc0040011))
                            {
                                Status.Text = "Link <" + linkName + "> Not Found";
                            }
                            else
                            {
                                if (hr == unchecked((int)0xc0040006))
                                {
                                    Status.Text = "No permission to write";
                                }
                                else
                                {
                                    if (hr == unchecked((int)0xc0040008))
                                    {
                                        Status.Text = "OPC Tag <" + linkName + "> is Invalid";
                                    }
                                    else
                                    {
                                        Status.Text = "Err: " + hr;
                                    }
                                }
                            }
                        }
                        Status.Text = Status.Text + System.Environment.NewLine + "Error: " + hr;
                    }
                    else
                    {
                        Status.Text = "Cannot Read Data, Not Connected";
                    }

                }
                else
                {
                    Status.Text = "Cannot Read Data, Not Connected";
                }

            }
            catch (Exception ex)
            {
                // A COM exception with HRESULT 0x800706BA resets the connection and stops both
                // timers. Any other exception is only shown.
                Status.Text = ex.Message;
                hr = System.Runtime.InteropServices.Marshal.GetHRForException(ex);
                if (hr == unchecked((int)0x800706BA))
                {
                    this.Disconnect();
                    this.Timer1Stop();
                    this.Timer2Stop();
                }
            }
        }
        #endregion

        /// <summary>
        /// Disables connection-dependent controls first, so they start off even if loading settings
        /// or the station lookups fail. One Link object is added to both labels. The lookups only
        /// refresh the button captions, and a load failure in the first one throws into this catch
        /// and skips the second.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            ResetWhenNoConnection();
            try
            {
                LoadSettings();
                LinkLabel.Link webLink = new LinkLabel.Link();
                // The address handed to Process.Start when either label is clicked.
                webLink.LinkData = "http://w1.weather.gov/xml/current_obs/";
                this.linkLabel1.Links.Add(webLink);
                this.linkLabel2.Links.Add(webLink);

                LoadButtonText1();
                LoadButtonText2();
            }
            catch (Exception ex)
            {
                this.Status.Text = ex.Message;
            }

        }
        /// <summary>
        /// Fetches station 1's document only to caption button1 with "Get Current Temp in "
        /// followed by the location text. It uses the same default ID and URL format as GetTemp1
        /// and does not change the temperature.
        /// </summary>
        private void LoadButtonText1()
        {
            XmlDocument _document = new XmlDocument();
            _document.XmlResolver = null;
            if (String.IsNullOrEmpty(this.Station1.Text))
                this.Station1.Text = "KCAK";

            string XML_PATH_FORMAT = Properties.Settings.Default.StationUrlFormat;
            string xmlPath = string.Format(XML_PATH_FORMAT, Station1.Text);
            _document.Load(xmlPath);

            try
            {
                XmlNodeList locationNodes = _document.GetElementsByTagName("location");
                if (locationNodes.Count > 0)
                {
                    string Location = locationNodes.Item(0).InnerText;
                    button1.Text = "Get Current Temp in " + Location;
                }
                
            }
            catch (Exception ex)
            {
                this.Status.Text = ex.Message;

            }
        }

        /// <summary>
        /// Same as LoadButtonText1 for station 2 and button2, defaulting the ID to PASC.
        /// </summary>
        private void LoadButtonText2()
        {
            XmlDocument _document = new XmlDocument();
            _document.XmlResolver = null;
            if (String.IsNullOrEmpty(this.Station2.Text))
                this.Station2.Text = "PASC";

            string XML_PATH_FORMAT = Properties.Settings.Default.StationUrlFormat;
            string xmlPath = string.Format(XML_PATH_FORMAT, Station2.Text);
            _document.Load(xmlPath);

            try
            {
                XmlNodeList locationNodes = _document.GetElementsByTagName("location");
                if (locationNodes.Count > 0)
                {
                    string Location = locationNodes.Item(0).InnerText;
                    button2.Text = "Get Current Temp in " + Location;
                }
                
            }
            catch (Exception ex)
            {
                this.Status.Text = ex.Message;

            }
        }
        /// <summary>
        /// Puts the form into its disconnected state: only Connect and the connector name stay
        /// usable, both timers are turned off, and their button captions are restored so the next
        /// timer click starts sending again.
        /// </summary>
        private void ResetWhenNoConnection()
        {
            btnConnect.Enabled = true;
            txtConnectorName.Enabled = true;
            btnDisconnect.Enabled = false;
            btnRead1.Enabled = false;
            btnWrite1.Enabled = false;
            btnRead2.Enabled = false;
            btnWrite2.Enabled = false;
            btnSendTemp1.Enabled = false;
            btnSendTemp2.Enabled = false;
            btnTimer.Enabled = false;
            btnTimer.Text = "Send every 10 seconds";
            btnTimer2.Enabled = false;
            btnTimer2.Text = "Send every 10 seconds";
            this.timer1.Enabled = false;
            this.timer2.Enabled = false;
        }

        private void btnRead2_Click(object sender, EventArgs e)
        {
            this.Read2();
        }
        /// <summary>
        /// Mirror of Read1 for link 2. Its catch also resets the connection when the HRESULT is
        /// 0x800706BA.
        /// </summary>
        private void Read2()
        {
            try
            {
                LinkName2.Text = LinkName2.Text.Trim();

                if (LinkName2.Text.Length < 1)
                {
                    Status.Text = "Please enter a TagMap/LinkName";
                    LinkName2.Focus();
                    return;
                }

                this.ReadValue(LinkName2.Text, CkBoxIsASide2.Checked, ref this.txtValue2, ref this.txtQuality2);
            }
            catch (Exception ex)
            {
                Status.Text = ex.Message;
                int hr = System.Runtime.InteropServices.Marshal.GetHRForException(ex);
                if (hr == unchecked((int)0x800706BA))
                {
                    this.Disconnect();
                    this.Timer1Stop();
                    this.Timer2Stop();
                }
            }

        }

        /// <summary>
        /// Writes whatever is typed in txtValue and txtQuality to link 1, not the fetched
        /// temperature. The quality text goes through WriteValue's mapping, and the timestamp rules
        /// match SendTemp1.
        /// </summary>
        private void btnWrite1_Click(object sender, EventArgs e)
        {
            string linkName = null;
            bool isASide = this.CkBoxIsASide.Checked;
            LinkName.Text = LinkName.Text.Trim();
            if (LinkName.Text.Length < 1)
            {
                Status.Text = "Please enter a Tag/LinkName";
            }
            else
            {
                try
                {
                    linkName = LinkName.Text.Trim();

                    if (BMClient != null)
                    {
                        if (this.BMData != null)
                        {
                            Object vData = null;
                            if (IsNumeric(this.txtValue.Text))
                            {
                                vData = Convert.ToSingle(this.txtValue.Text);
                            }
                            else
                            {
                                vData = this.txtValue.Text;
                            }
                            DateTime ts =  DateTime.Now;
                            if (this.ckSendTS.Checked)
                            {
                                try
                                {
                                    ts = DateTime.Parse(this.txtTimestamp.Text);
                                }
                                catch { }
                            }
                            WriteValue(linkName, vData, this.txtQuality.Text, ts, isASide);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Status.Text = ex.Message;
                    int hr = System.Runtime.InteropServices.Marshal.GetHRForException(ex);
                    if (hr == unchecked((int)0x800706BA))
                    {
                        this.Disconnect();
                        this.Timer1Stop();
                        this.Timer2Stop();
                    }

                }
            }
        }
        /// <summary>
        /// Shared write path for both links. It maps the quality text to an OPC quality integer,
        /// pauses 500 ms, and issues the write, with a timestamp when ckSendTS is checked. If the
        /// call is accepted, it polls GetWriteResult for the outcome. Every result ends up as a
        /// message in Status; nothing is returned to the caller.
        /// </summary>
        private void WriteValue(string szTagMap, object wValue, string szQuality, DateTime timestamp, bool IsASide)
        {
            int iTimeout = 0;
            int hr = 0;
            try
            {
                if (BMClient != null)
                {
                    if (this.BMData != null)
                    {
                        hr = 0;
                        object vData = wValue;
                        int opcquality = 0;
                        string szQual = null;

                        szQual = szQuality;
                        // Numeric text is used directly ("192" gives 192, which is 0xC0).
                        // Otherwise GOOD gives 0xC0, UNCERTAIN gives 0x40 and BAD gives 0, without
                        // regard to case, and any other text also gives 0xC0. Text like "1.5"
                        // passes IsNumeric but makes Convert.ToInt32 throw, which lands in the
                        // catch below.
                        if (IsNumeric(szQual))
                        {
                            opcquality = System.Convert.ToInt32(szQual);
                        }
                        else
                        {
                            if (szQual.ToUpper() == "GOOD")
                            {
                                opcquality = unchecked((int)0xc0);
                            }
                            else
                            {
                                if (szQual.ToUpper() == "UNCERTAIN")
                                {
                                    opcquality = unchecked((int)0x40);
                                }
                                else
                                {
                                    if (szQual.ToUpper() == "BAD")
                                    {
                                        opcquality = unchecked((int)0x00);
                                    }
                                    else
                                    {
                                        opcquality = unchecked((int)0xc0);
                                    }
                                }
                            }
                        }

                        Status.Text = "Waiting for Write to complete...";
                        // Invalidate only requests a repaint. Unlike Status.Update in the connect
                        // path, it does not paint at once while this thread sleeps.
                        Status.Invalidate();
                        System.Threading.Thread.Sleep(500);

                        if (this.ckSendTS.Checked)
                        {
                            // OpcCom.Interop.GetFILETIME converts the DateTime into the FILETIME
                            // that the timestamped write takes.
                            _FILETIME ft = OpcCom.Interop.GetFILETIME(timestamp);
                            hr = this.BMData.WriteValueWithTS(szTagMap, IsASide, vData, opcquality, ft);
                        }
                        else
                        {
                            hr = this.BMData.WriteValue(szTagMap, IsASide, vData, opcquality);
                        }
                        // A non-zero hr here means the write was rejected outright, so a message
                        // is chosen from the known codes and no result is polled.
                        if (hr != 0)
                        {
                            if (hr == unchecked((int)0xc0040011))
                            {
                                Status.Text = "AppKey Tag Not Found";
                            }
                            else
                            {
                                if (hr == unchecked((int)0xc0040006))
                                {
                                    Status.Text = "Group permission does not allow writes or tag is not writeable!";
                                }
                                else
                                {
                                    if (hr == unchecked((int)0xc0040008))
                                    {
                                        Status.Text = "OPC Tag is Invalid";
                                    }
                                    else
                                    {
                                        if (hr == unchecked((int)0xc0040011))
                                        {
                                            Status.Text = "Tag Not Found";
                                        }
                                        else
                                        {
                                            Status.Text = "Error: " + hr;
                                        }
                                    }
                                }
                            }
                        }
                        if (hr == 0)
                        {
                            // One GetWriteResult call, then up to 10 more while it keeps returning
                            // 0x8000000A, each followed by a 500 ms sleep, so a pending write is
                            // awaited for about 5 seconds. If it still returns that code
                            // afterwards, the chain below reports a time-out.
                            iTimeout = 10;
                            hr = this.BMData.GetWriteResult(szTagMap, IsASide);
                            while (hr == unchecked((int)0x8000000A) && iTimeout > 0)
                            {
                                hr = this.BMData.GetWriteResult(szTagMap, IsASide);
                                System.Threading.Thread.Sleep(500);
                                iTimeout -= 1;
                            }
                            if (hr != 0)
                            {
                                if (hr == unchecked((int)0xc0040011))
                                {
                                    Status.Text = "LinkName Not Found";
                                }
                                else
                                {
                                    if (hr == unchecked((int)0xc0040006))
                                    {
                                        Status.Text = "Group permission does not allow writes or tag is not writeable!";
                                    }
                                    else
                                    {
                                        if (hr == unchecked((int)0xc0040008))
                                        {
                                            Status.Text = "OPC Tag is Invalid";
                                        }
                                        else
                                        {
                                            if (hr == unchecked((int)0xc0040011))
                                            {
                                                Status.Text = "Tag Not Found";
                                            }
                                            else
                                            {
                                                if (hr == unchecked((int)0x80004005))
                                                {
                                                    Status.Text = "Operation Failed, Unspecified Error";
                                                }
                                                else
                                                {
                                                    if (hr == unchecked((int)0x8000000A))
                                                    {
                                                        Status.Text = "Write Operation Timed-Out";
                                                    }
                                                    else
                                                    {
                                                        Status.Text = "Write Error: " + hr;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Reached only when both the write call and its polled result
                                // returned 0.
                                Status.Text = "Write was successful!";
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the COM calls or from quality conversion end here. For HRESULT
                // 0x800706BA the link is disconnected and timer1 stopped.
                Status.Text = ex.Message;
                hr = System.Runtime.InteropServices.Marshal.GetHRForException(ex);
                if (hr == unchecked((int)0x800706BA))
                {
                    this.Disconnect();
                    this.Timer1Stop();
                }
            }
        }
        /// <summary>
        /// True when the text parses as a float in the current culture, so "41", "-3.5" and "1e3"
        /// count while "", "abc" and null do not. The result decides whether values are sent as
        /// floats or strings and whether quality text is read as a number.
        /// </summary>
        public bool IsNumeric(string value)
        {
            try
            {
                float result = float.Parse(value);
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Mirror of btnWrite1_Click for link 2, using txtValue2, txtQuality2, txtTimestamp2 and
        /// CkBoxIsASide2.
        /// </summary>
        private void btnWrite2_Click(object sender, EventArgs e)
        {
            string linkName = null;
            bool isASide = this.CkBoxIsASide2.Checked;
            LinkName2.Text = LinkName2.Text.Trim();
            if (LinkName2.Text.Length < 1)
            {
                Status.Text = "Please enter a Tag/LinkName";
            }
            else
            {
                try
                {
                    linkName = LinkName2.Text.Trim();

                    if (BMClient != null)
                    {
                        if (this.BMData != null)
                        {
                            Object vData = null;
                            if (IsNumeric(this.txtValue2.Text))
                            {
                                vData = Convert.ToSingle(this.txtValue2.Text);
                            }
                            else
                            {
                                vData = this.txtValue2.Text;
                            }
                            DateTime ts = DateTime.Now;
                            if (this.ckSendTS.Checked)
                            {
                                try
                                {
                                    ts = DateTime.Parse(this.txtTimestamp2.Text);
                                }
                                catch { }
                            }
                            WriteValue(linkName, vData, this.txtQuality2.Text, ts, isASide);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Status.Text = ex.Message;
                }
            }
        }
        /// <summary>
        /// Runs every 10 seconds while timer1 is on: fetch, then send. Only a failed URL build or
        /// fetch skips the send. A document that loads but cannot be parsed is reported by GetTemp1
        /// itself, and SendTemp1 then sends whatever temperature the box still holds.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                this.GetTemp1();
            }
            catch (Exception ex)
            {
                this.Status.Text = "Cannot get temperature for Station 1! Verify your network is connected to the internet!";
                this.Status.Text += System.Environment.NewLine + ex.Message;
                return;
            }

            try
            {
                this.SendTemp1();
            }
            catch (Exception ex)
            {
                this.Status.Text = "Cannot send temperature to BridgeMaster! Verify your network is connected to the internet!";
                this.Status.Text += System.Environment.NewLine + ex.Message;
            }

        }

        /// <summary>
        /// Same sequence as timer1_Tick for station 2 and link 2.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            try
            {
                this.GetTemp2();
            }
            catch (Exception ex)
            {
                this.Status.Text = "Cannot get temperature for Station2! Verify your network is connected to the internet!";
                this.Status.Text += System.Environment.NewLine + ex.Message;
                return;
            }

            try
            {
                this.SendTemp2();
            }
            catch (Exception ex)
            {

                this.Status.Text = "Cannot send temperature to BridgeMaster! Verify your network is connected to the internet!";
                this.Status.Text += System.Environment.NewLine + ex.Message;
            }

        }
        /// <summary>
        /// Toggles on the timer's Enabled state, which Start sets to true, so successive clicks
        /// alternate between starting and stopping.
        /// </summary>
        private void btnTimer_Click(object sender, EventArgs e)
        {
            if (timer1.Enabled == false)
                this.Timer1Start();
            else
                this.Timer1Stop();
        }

        /// <summary>
        /// The interval is reset to 10 seconds on every start. The first tick comes one interval
        /// later, not immediately.
        /// </summary>
        private void Timer1Start()
        {
            this.timer1.Interval = 10000;
            this.timer1.Start();
            this.btnTimer.Text = "Stop sending";
        }
        /// <summary>
        /// The caption is restored so the button again offers to start sending.
        /// </summary>
        private void Timer1Stop()
        {
            this.timer1.Stop();
            this.timer1.Enabled = false;
            this.btnTimer.Text = "Send every 10 seconds";
        }
        private void btnTimer2_Click(object sender, EventArgs e)
        {
            if (timer2.Enabled == false)
                this.Timer2Start();
            else
                this.Timer2Stop();
        }

        /// <summary>
        /// Same as Timer1Start for timer2 and btnTimer2.
        /// </summary>
        private void Timer2Start()
        {
            this.timer2.Interval = 10000;
            this.timer2.Start();
            this.btnTimer2.Text = "Stop sending";
        }
        /// <summary>
        /// Same as Timer1Stop for timer2 and btnTimer2.
        /// </summary>
        private void Timer2Stop()
        {
            this.timer2.Stop();
            this.timer2.Enabled = false;
            this.btnTimer2.Text = "Send every 10 seconds";
        }

        /// <summary>
        /// Keeps the send button's caption naming the link. An empty box leaves the old caption and
        /// does not mark the settings dirty.
        /// </summary>
        private void LinkName_TextChanged(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.LinkName.Text))
            {
                this.btnSendTemp1.Text = "Send Temperature to " + this.LinkName.Text;
                this.bNeedSave = true;
            }
        }

        /// <summary>
        /// Same as LinkName_TextChanged for link 2 and its send button.
        /// </summary>
        private void LinkName2_TextChanged(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.LinkName2.Text))
            {
                this.btnSendTemp2.Text = "Send Temperature to " + this.LinkName2.Text;
                this.bNeedSave = true;
            }
        }

        /// <summary>
        /// Any edit, even an empty one, marks the settings dirty.
        /// </summary>
        private void txtConnectorName_TextChanged(object sender, EventArgs e)
        {
            this.bNeedSave = true;
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.SaveSettings();
        }

        /// <summary>
        /// Opens the label's LinkData string with the shell's default handler. Form1_Load sets that
        /// data.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Link.LinkData as string);
        }

        /// <summary>
        /// Also fires when LoadSettings or the fetch methods fill in a station ID.
        /// </summary>
        private void Station1_TextChanged(object sender, EventArgs e)
        {
            this.bNeedSave = true;
        }

        private void Station2_TextChanged(object sender, EventArgs e)
        {
            this.bNeedSave = true;
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Link.LinkData as string);

        }

        /// <summary>
        /// Station 1's send and timer buttons are usable only when a temperature has been fetched
        /// and IsConnected is true. Re-evaluated on each temperature change, after connecting and
        /// after disconnecting.
        /// </summary>
        private void CheckSendTemp1()
        {
            if (!String.IsNullOrEmpty(this.Temperature.Text) &&  IsConnected())
            {
                this.btnSendTemp1.Enabled = true;
                this.btnTimer.Enabled = true;
            }
            else
            {
                this.btnSendTemp1.Enabled = false;
                this.btnTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Same rule as CheckSendTemp1 for station 2's send and timer buttons.
        /// </summary>
        private void CheckSendTemp2()
        {
            if (!String.IsNullOrEmpty(this.Temperature2.Text) && IsConnected())
            {
                this.btnSendTemp2.Enabled = true;
                this.btnTimer2.Enabled = true;
            }
            else
            {
                this.btnSendTemp2.Enabled = false;
                this.btnTimer2.Enabled = false;
            }
        }
        /// <summary>
        /// Any change to the temperature box, including a fetch, re-checks whether sending is
        /// allowed.
        /// </summary>
        private void Temperature_TextChanged(object sender, EventArgs e)
        {
            this.CheckSendTemp1();
        }

        private void Temperature2_TextChanged(object sender, EventArgs e)
        {
            this.CheckSendTemp2();
        }

        /// <summary>
        /// Shows the executing assembly's file version in an information box.
        /// </summary>
        private void aboutEventConfiguratorToolStripMenuItem_Click(object sender, EventArgs e)
        {

            var reference = System.Diagnostics.FileVersionInfo.GetVersionInfo(
            System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            System.Windows.Forms.MessageBox.Show("The CalreLor Company- BridgeMaster API Test" + System.Environment.NewLine + 
                "Get Temperatures, 2010-2013. Product Release: " + reference, "Get Temperatures",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Information);
        }

        /// <summary>
        /// Asks only when bNeedSave is set. Cancel keeps the form open, Yes saves first, and No
        /// disposes without saving.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.bNeedSave)
            {
                DialogResult r = System.Windows.Forms.MessageBox.Show("Do you wish to save settings?", "The CalreLor Company",
                System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                System.Windows.Forms.MessageBoxIcon.Information);
                if (r == System.Windows.Forms.DialogResult.Cancel)
                    return;
                if (r == System.Windows.Forms.DialogResult.Yes)
                    this.SaveSettings();

            }
            this.Dispose();
        }

        /// <summary>
        /// Upper-cases the station ID when focus leaves the box, matching what button1_Click does
        /// before a fetch.
        /// </summary>
        private void Station1_Leave(object sender, EventArgs e)
        {
            Station1.Text = Station1.Text.ToUpper();
        }

        /// <summary>
        /// Same as Station1_Leave for the second station box.
        /// </summary>
        private void Station2_Leave(object sender, EventArgs e)
        {
            this.Station2.Text = this.Station2.Text.ToUpper();
        }
    }
}
