/*
 * Runs a Windows Forms panel that starts, stops and monitors a configured set of Windows services
 * and standalone executables, listing each one in a colour-coded list view. The constructor reads
 * ConfigData and builds one BridgeMasterService entry per item in the shared
 * BMGlobal.serviceControllers array. Services fill the low indexes and executables follow, and the
 * list view rows use the same indexes. Start/stop buttons walk that array in order (start) or in
 * reverse (stop), while a background timer polls every row and marshals status changes onto the UI
 * thread. The form also hides to a tray icon when minimised, launches the configurator app and
 * opens log files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalreLor.BridgeMasterControlPanel
{
    public class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shows the outcome of the last start, stop or polled status change.
        /// </summary>
        private Label StatusLabel;
        private Button StartAllButton;
        private Button StopAllButton;
        private System.Diagnostics.Process BMConfigurator;
        /// <summary>
        /// Number of Windows services from ConfigData; they occupy indexes 0..ServiceCount-1 in
        /// both serviceControllers and listView1.
        /// </summary>
        private int ServiceCount;
        /// <summary>
        /// Number of executables; executable j sits at index ServiceCount + j in serviceControllers
        /// and the list view, but at index j in TheExecutables.
        /// </summary>
        private int ExeCount;
        private System.ComponentModel.Container components = null;
        private vbAccelerator.Components.Shell.SysTray sysTray;
        private ImageList iconList;
        private ListView listView1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fIleToolStripMenuItem;
        /// <summary>
        /// Static so other code can read the loaded configuration; it is created once in the
        /// constructor.
        /// </summary>
        public static ConfigData TheConfigData;
        /// <summary>
        /// One Process per executable, indexed 0..ExeCount-1; a slot may be replaced by an already
        /// running process found by name.
        /// </summary>
        System.Diagnostics.Process[] TheExecutables;
        private Button ConfigureButton;
        private PictureBox pictureBox1;
        /// <summary>
        /// Polling timer that raises UpdateStatus on a worker thread, not the UI thread.
        /// </summary>
        private System.Timers.Timer t;
        private Label label2;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutBridgeMasterControlPanelToolStripMenuItem;
        /// <summary>
        /// Stays empty until GetLogFileName finds the logger service not running;
        /// btnViewLogFile_Click treats an empty name as unavailable.
        /// </summary>
        private string LogFileName = "";
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem currentLogFilesToolStripMenuItem;
        private ToolStripMenuItem selectLogFilesToolStripMenuItem;
        private OpenFileDialog openFileDialog1;
        private bool bRunningLogService;
        /// <summary>
        /// One-shot timer that re-enables StartAllButton a configured time after
        /// StopAllButton_Click finishes.
        /// </summary>
        private Timer DelayTimer;
        private Button ViewLogFileButton;
        /// <summary>
        /// Counts polled rows across UpdateStatus calls to decide when to force a garbage
        /// collection.
        /// </summary>
        private int gcCount;
        private Label label1;
        private Label ConfigFileLabel;

        public Form1()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Everything below depends on this configuration, so it must load before the counts
            // and arrays are sized.
            TheConfigData = new ConfigData();

            ServiceCount = TheConfigData.ServiceCount;
            ExeCount = TheConfigData.ExeCount;
            // Each slot gets an empty Process here so later code can set StartInfo on it without a
            // null check.
            TheExecutables = new System.Diagnostics.Process[ExeCount];
            for(int i=0;i<ExeCount;i++)
            {   TheExecutables[i] = new System.Diagnostics.Process();  }

            // The timer starts before the list view rows exist; UpdateStatus swallows per-row
            // exceptions, so an early tick only skips rows.
            t = new System.Timers.Timer(TheConfigData.UpdateRate);
            t.Elapsed += new System.Timers.ElapsedEventHandler(UpdateStatus);
            t.Start();

            InitializeListView();

            string sStatus;
            // Sized for services plus executables so one index addresses both the controller and
            // its list view row.
            BMGlobal.serviceControllers = new BridgeMasterService[ServiceCount + ExeCount];
            BMConfigurator = new System.Diagnostics.Process();

            for (int i = 0; i < ServiceCount; i++)
            {
                BMGlobal.serviceControllers[i] =new BridgeMasterService();
                BMGlobal.serviceControllers[i].ServiceName = TheConfigData.ServiceName[i];
                BMGlobal.serviceControllers[i].Delay = TheConfigData.Delay[i];
                BMGlobal.serviceControllers[i].IsService = true;

                // Turning off UseItemStyleForSubItems lets SetStatusofItemInView colour each
                // sub-item separately.
                listView1.Items.Add(BMGlobal.serviceControllers[i].ServiceName).UseItemStyleForSubItems = false;
                try
                {
                    // If reading Status throws (for example the service cannot be found), the row
                    // shows "Not Installed" instead.
                    sStatus = BMGlobal.serviceControllers[i].Status.ToString();
                }
                catch
                {
                    sStatus="Not Installed";
                }
                // Sub-item 1 is the status column that SetStatusofItemInView and UpdateStatus read
                // and write.
                var subItem=listView1.Items[i].SubItems.Add(sStatus);
                SetStatusofItemInView(i, sStatus);
                subItem.Font = new Font("Arial", (float)8, FontStyle.Bold | FontStyle.Italic);

            }


            //Added additional items
            for (int i = ServiceCount, j = 0; i < ServiceCount+ExeCount; i++,j++)
            {
                BMGlobal.serviceControllers[i] = new BridgeMasterService();
                // For executables, ServiceName holds the executable file name, such as "tool.exe".
                BMGlobal.serviceControllers[i].ServiceName = TheConfigData.ExeName[j];
                BMGlobal.serviceControllers[i].ExePath = TheConfigData.ExePath[j];
                BMGlobal.serviceControllers[i].Delay = TheConfigData.ExeDelay[j];
                BMGlobal.serviceControllers[i].IsService = false;

                listView1.Items.Add(BMGlobal.serviceControllers[i].ServiceName).UseItemStyleForSubItems = false;

                //Check For Process Already Running
                System.Diagnostics.Process[] Running = System.Diagnostics.Process.GetProcessesByName(BMGlobal.serviceControllers[i].ServiceName.Replace(".exe",""));
                // Zero matches and more than one match are both treated as not running, so the
                // slot keeps a fresh Process ready to launch.
                if ((Running == null) || (Running.Length != 1))
                {
                    // Joins folder and file with exactly one backslash, e.g. "C:\Apps" and
                    // "tool.exe" give "C:\Apps\tool.exe", and "C:\Apps\" does not get a second
                    // one.
                    if (BMGlobal.serviceControllers[i].ExePath.EndsWith(@"\"))
                        TheExecutables[j].StartInfo.FileName = BMGlobal.serviceControllers[i].ExePath + BMGlobal.serviceControllers[i].ServiceName;
                    else
                        TheExecutables[j].StartInfo.FileName = BMGlobal.serviceControllers[i].ExePath + @"\" + BMGlobal.serviceControllers[i].ServiceName;

                    TheExecutables[j].StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                    sStatus = "Stopped";
                }
                else
                {
                    // Adopting the live process lets StopAllButton_Click kill an instance this
                    // panel did not start.
                    TheExecutables[j] = Running[0];
                    sStatus = "Running";
                }
                var subItem = listView1.Items[i].SubItems.Add(sStatus);
                SetStatusofItemInView(i, sStatus);
                subItem.Font = new Font("Arial", (float)8, FontStyle.Bold | FontStyle.Italic);

            }
            // Passing false keeps this startup lookup silent if it fails.
            GetLogFileName(false);

            // Create the system tray control.
            sysTray = new vbAccelerator.Components.Shell.SysTray(this);

            // Load the icon:
            iconList = new System.Windows.Forms.ImageList();
            // Set here, after InitializeComponent, so the path reflects the configuration just
            // loaded.
            ConfigFileLabel.Text = TheConfigData.RuntimeConfigFile;

            // The tray shows the form's own icon as its only image, hence IconIndex 0.
            iconList.Images.Add(this.Icon);
            // Modify the system tray properties:
            sysTray.IconImageList = iconList;
            sysTray.IconIndex = 0;
            // Add an event - this handles the icon double-click event:
            sysTray.DoubleClick += new EventHandler(DoRestore);
        }
        /// <summary>
        /// Adds the two columns every row depends on: name at sub-item 0 and status at sub-item 1.
        /// </summary>
        public void InitializeListView()
        {
            listView1.View = System.Windows.Forms.View.Details;
            // Width -1 sizes the column to its longest item and -2 to its header text.
            listView1.Columns.Add("Process", -1, HorizontalAlignment.Left);
            listView1.Columns.Add("Status", -2, HorizontalAlignment.Left);
        }
        /// <summary>
        /// Writes the status text into column 1 and colours both cells. Matching is
        /// case-insensitive, so ServiceControllerStatus names such as "StartPending" hit the
        /// "startpending" case. Unknown text resets both cells to the default colour.
        /// </summary>
        public void SetStatusofItemInView(int index, string newStatus)
        {
            listView1.Items[index].SubItems[1].Text = newStatus;
            // The literal strings "Stopped", "Running", "Failed to start" and "Not Installed" used
            // elsewhere must match these lower-cased cases to get a colour.
            switch (newStatus.ToLower())
            {
                case "stopped":
                    listView1.Items[index].SubItems[0].BackColor = System.Drawing.Color.Red;
                    listView1.Items[index].SubItems[1].BackColor = System.Drawing.Color.Red;
                    break;
                case "failed to start":
                case "not installed":
                    listView1.Items[index].SubItems[0].BackColor = System.Drawing.Color.Yellow;
                    listView1.Items[index].SubItems[1].BackColor = System.Drawing.Color.Yellow;
                    break;
                case "running":
                    listView1.Items[index].SubItems[0].BackColor = System.Drawing.Color.LightGreen;
                    listView1.Items[index].SubItems[1].BackColor = System.Drawing.Color.LightGreen;
                    break;
                case "startpending":
                    listView1.Items[index].SubItems[0].BackColor = System.Drawing.Color.GreenYellow;
                    listView1.Items[index].SubItems[1].BackColor = System.Drawing.Color.GreenYellow;
                    break;
                case "stoppending":
                    listView1.Items[index].SubItems[0].BackColor = System.Drawing.Color.HotPink;
                    listView1.Items[index].SubItems[1].BackColor = System.Drawing.Color.HotPink;
                    break;
                case "paused":
                case "pausepending":
                case "continuepending":
                    listView1.Items[index].SubItems[0].BackColor = System.Drawing.Color.DeepPink;
                    listView1.Items[index].SubItems[1].BackColor = System.Drawing.Color.DeepPink;
                    break;
                default:
                    listView1.Items[index].SubItems[0].BackColor = System.Drawing.Color.Empty;
                    listView1.Items[index].SubItems[1].BackColor = System.Drawing.Color.Empty;
                    break;
            }

        }

        /// <summary>
        /// Disposes only the designer container; the processes, tray control and polling timer are
        /// not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.StatusLabel = new System.Windows.Forms.Label();
            this.listView1 = new System.Windows.Forms.ListView();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fIleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.currentLogFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectLogFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutBridgeMasterControlPanelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DelayTimer = new System.Windows.Forms.Timer(this.components);
            this.ConfigureButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.StopAllButton = new System.Windows.Forms.Button();
            this.StartAllButton = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.ViewLogFileButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.ConfigFileLabel = new System.Windows.Forms.Label();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // StatusLabel
            // 
            this.StatusLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.StatusLabel.Location = new System.Drawing.Point(78, 232);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(398, 36);
            this.StatusLabel.TabIndex = 0;
            // 
            // listView1
            // 
            this.listView1.Location = new System.Drawing.Point(21, 27);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(264, 76);
            this.listView1.TabIndex = 7;
            this.listView1.UseCompatibleStateImageBehavior = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fIleToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(496, 24);
            this.menuStrip1.TabIndex = 9;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fIleToolStripMenuItem
            // 
            this.fIleToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.fIleToolStripMenuItem.Name = "fIleToolStripMenuItem";
            this.fIleToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fIleToolStripMenuItem.Text = "File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(92, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.currentLogFilesToolStripMenuItem,
            this.selectLogFilesToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // currentLogFilesToolStripMenuItem
            // 
            this.currentLogFilesToolStripMenuItem.Name = "currentLogFilesToolStripMenuItem";
            this.currentLogFilesToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.currentLogFilesToolStripMenuItem.Text = "Current Log File...";
            this.currentLogFilesToolStripMenuItem.Click += new System.EventHandler(this.currentLogFilesToolStripMenuItem_Click);
            // 
            // selectLogFilesToolStripMenuItem
            // 
            this.selectLogFilesToolStripMenuItem.Name = "selectLogFilesToolStripMenuItem";
            this.selectLogFilesToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.selectLogFilesToolStripMenuItem.Text = "Select Log Files...";
            this.selectLogFilesToolStripMenuItem.Click += new System.EventHandler(this.selectLogFilesToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutBridgeMasterControlPanelToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutBridgeMasterControlPanelToolStripMenuItem
            // 
            this.aboutBridgeMasterControlPanelToolStripMenuItem.Name = "aboutBridgeMasterControlPanelToolStripMenuItem";
            this.aboutBridgeMasterControlPanelToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
            this.aboutBridgeMasterControlPanelToolStripMenuItem.Text = "About BridgeMaster Control Panel...";
            this.aboutBridgeMasterControlPanelToolStripMenuItem.Click += new System.EventHandler(this.aboutBridgeMasterControlPanelToolStripMenuItem_Click);
            // 
            // DelayTimer
            // 
            this.DelayTimer.Interval = 1000;
            this.DelayTimer.Tick += new System.EventHandler(this.DelayTimer_Tick);
            // 
            // ConfigureButton
            // 
            this.ConfigureButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ConfigureButton.Location = new System.Drawing.Point(302, 29);
            this.ConfigureButton.Name = "ConfigureButton";
            this.ConfigureButton.Size = new System.Drawing.Size(173, 34);
            this.ConfigureButton.TabIndex = 10;
            this.ConfigureButton.Text = "Configure...";
            this.ConfigureButton.Click += new System.EventHandler(this.ConfigureButton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(29, 242);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 13);
            this.label2.TabIndex = 15;
            this.label2.Text = "Status:";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBox1.ErrorImage = global::BridgeMasterControlPanel.Properties.Resources.calrelor;
            this.pictureBox1.Image = global::BridgeMasterControlPanel.Properties.Resources.CalreLorLogo3DNewTag;
            this.pictureBox1.Location = new System.Drawing.Point(302, 119);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(173, 44);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 12;
            this.pictureBox1.TabStop = false;
            // 
            // StopAllButton
            // 
            this.StopAllButton.AutoSize = true;
            this.StopAllButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StopAllButton.Image = global::BridgeMasterControlPanel.Properties.Resources.newbigstop;
            this.StopAllButton.Location = new System.Drawing.Point(171, 108);
            this.StopAllButton.Name = "StopAllButton";
            this.StopAllButton.Size = new System.Drawing.Size(91, 67);
            this.StopAllButton.TabIndex = 5;
            this.StopAllButton.Click += new System.EventHandler(this.StopAllButton_Click);
            // 
            // StartAllButton
            // 
            this.StartAllButton.AutoSize = true;
            this.StartAllButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StartAllButton.Image = global::BridgeMasterControlPanel.Properties.Resources.newbigstart;
            this.StartAllButton.Location = new System.Drawing.Point(46, 108);
            this.StartAllButton.Name = "StartAllButton";
            this.StartAllButton.Size = new System.Drawing.Size(91, 67);
            this.StartAllButton.TabIndex = 4;
            this.StartAllButton.Click += new System.EventHandler(this.StartAllButton_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // ViewLogFileButton
            // 
            this.ViewLogFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ViewLogFileButton.Location = new System.Drawing.Point(302, 69);
            this.ViewLogFileButton.Name = "ViewLogFileButton";
            this.ViewLogFileButton.Size = new System.Drawing.Size(173, 34);
            this.ViewLogFileButton.TabIndex = 16;
            this.ViewLogFileButton.Text = "View Log File...";
            this.ViewLogFileButton.Click += new System.EventHandler(this.ViewLogFileButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 191);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = "Config File:";
            // 
            // ConfigFileLabel
            // 
            this.ConfigFileLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ConfigFileLabel.Location = new System.Drawing.Point(78, 180);
            this.ConfigFileLabel.Name = "ConfigFileLabel";
            this.ConfigFileLabel.Size = new System.Drawing.Size(398, 35);
            this.ConfigFileLabel.TabIndex = 18;
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(496, 279);
            this.Controls.Add(this.ConfigFileLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ViewLogFileButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.ConfigureButton);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.StopAllButton);
            this.Controls.Add(this.StartAllButton);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "Bridge Master Control Panel";
            this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Windows Forms and the file dialog need a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Looks for another process with this program's name so that only one panel is left
            // running.
            System.Diagnostics.Process CurrentInstance = GetRunningInstance();
            if (CurrentInstance == null)
            {
                // No instance of this form is running, start new one
                Application.Run(new Form1());
            }
            else
            {
                //If we get here an instance already exists
                //Kill it and restart a new instance
                try
                {
                    // A failed kill is ignored and a new form starts anyway.
                    CurrentInstance.Kill();
                }
                catch { }
                Application.Run(new Form1());
                // Application.Run blocks until the new form closes, so this call runs only after
                // that. The value 1 is the Win32 SW_SHOWNORMAL command.
                ShowWindow(CurrentInstance.MainWindowHandle, 1);
            }

        }
        /// <summary>
        /// Returns the first process sharing this process name but with a different Id, or null
        /// when this is the only one. With several others running, which one comes back depends on
        /// the order GetProcessesByName returns.
        /// </summary>
        public static System.Diagnostics.Process GetRunningInstance()
        {
            System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(current.ProcessName);

            //Loop through the running processes in with the same name 
            foreach (System.Diagnostics.Process process in processes)
            {
                //Ignore the current process 
                if (process.Id != current.Id)
                {
                    //Return the other process instance.
                    return process;
                }
            }

            //No other instance was found, return null.
            return null;
        }

        #region Button clicks and Events

        /// <summary>
        /// Starts every row in order, waiting on each one before moving on. The whole loop runs on
        /// the UI thread, so the form only repaints through the explicit Update calls. j tracks the
        /// next TheExecutables slot and advances only as executable rows are handled.
        /// </summary>
        private void StartAllButton_Click(object sender, EventArgs e)
        {
            int j = 0;
            bool success = false;
            // Cursor.Current applies only while this handler blocks the message loop, and it is
            // reset to the arrow at the end.
            Cursor.Current = Cursors.WaitCursor;

            //Check for not running as service
            if (!TheConfigData.RunAsService)
            {
                StatusLabel.Text = "Not enabled to run as service, Cannot Startup service!\nUse BridgeMaster Configurator for setup";
                StatusLabel.Update();
                return;
            }
            // This local DateTime hides the DelayTimer field inside this method; the field's Timer
            // is not touched here.
            DateTime DelayTimer;
            DateTime TimeNow;
            TimeSpan DeltaTime;
            int milliDelta = 0;

            StatusLabel.Text = "Starting BridgeMaster Services...";
            StatusLabel.Update();
            ConfigFileLabel.Text = TheConfigData.RuntimeConfigFile;
            ConfigFileLabel.Update();
            for (int i = 0; i < ServiceCount + ExeCount; i++)
            {
                try
                {
                    if (BMGlobal.serviceControllers[i].IsService)
                    {
                        // A service that is already running is skipped, but its row is still
                        // refreshed below and still counts as a success.
                        if (!BMGlobal.serviceControllers[i].Status.Equals(System.ServiceProcess.ServiceControllerStatus.Running))
                        {
                            BMGlobal.serviceControllers[i].Start();
                            StatusLabel.Text = BMGlobal.serviceControllers[i].Status.ToString();
                            // The UI thread waits here until the service reports Running or falls
                            // back to Stopped, which counts as a failed start.
                            BMGlobal.serviceControllers[i].Refresh();
                            // Polls about every millisecond with no timeout. A service stuck in a
                            // pending state keeps the UI blocked here.
                            while (!BMGlobal.serviceControllers[i].Status.Equals(System.ServiceProcess.ServiceControllerStatus.Running) &&
                                   !BMGlobal.serviceControllers[i].Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped))
                            {
                                System.Threading.Thread.Sleep(1);
                                BMGlobal.serviceControllers[i].Refresh();
                            }
                            // Falling back to Stopped is thrown so that the catch below marks the
                            // row "Failed to start".
                            if (BMGlobal.serviceControllers[i].Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped))
                                throw new InvalidOperationException("Service stopped during startup.");
                            DelayTimer = System.DateTime.Now;
                            milliDelta = 0;
                            // Waits the configured per-service Delay in milliseconds before the
                            // next row starts, repainting the row's status as it goes. For
                            // example, Delay 2000 loops until about 2000 ms have passed since
                            // DelayTimer was taken.
                            while (BMGlobal.serviceControllers[i].Delay > milliDelta)
                            {
                                System.Threading.Thread.Sleep(1);
                                TimeNow = System.DateTime.Now;
                                DeltaTime = TimeNow.Subtract(DelayTimer);
                                milliDelta = (int)DeltaTime.TotalMilliseconds;
                                SetStatusofItemInView(i, BMGlobal.serviceControllers[i].Status.ToString());
                                // Repaints only when the elapsed whole milliseconds land exactly
                                // on a multiple of 500 (500, 1000, ...), so some of those points
                                // can be missed.
                                if ((milliDelta % 500) == 0) listView1.Update();
                            }
                        }
                        SetStatusofItemInView(i, BMGlobal.serviceControllers[i].Status.ToString());
                        // success is overwritten on every row, so the final message reflects only
                        // the last row handled.
                        success = true;
                    }
                    else //Is an Executable we need to start
                    {
                        //check for process already running to prevent multiple launches
                        System.Diagnostics.Process[] Running = System.Diagnostics.Process.GetProcessesByName(BMGlobal.serviceControllers[i].ServiceName.Replace(".exe", ""));
                        // Same rule as in the constructor: launch unless exactly one process with
                        // this name exists.
                        if ((Running == null) || (Running.Length != 1))
                        {
                            if (BMGlobal.serviceControllers[i].ExePath.EndsWith(@"\"))
                                TheExecutables[j].StartInfo.FileName = BMGlobal.serviceControllers[i].ExePath + BMGlobal.serviceControllers[i].ServiceName;
                            else
                                TheExecutables[j].StartInfo.FileName = BMGlobal.serviceControllers[i].ExePath + @"\" + BMGlobal.serviceControllers[i].ServiceName;

                            TheExecutables[j].StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                            TheExecutables[j].Start();
                        }
                        else
                        {
                            // Adopting the existing process replaces this slot's Process,
                            // including any StartInfo set earlier.
                            TheExecutables[j] = Running[0];
                            if (TheExecutables[j].HasExited)
                            {
                                TheExecutables[j].Start();
                            }

                        }
                        // The configured delay also serves as the settle time before deciding
                        // whether the process stayed up.
                        System.Threading.Thread.Sleep(BMGlobal.serviceControllers[i].Delay);
                        string sStatus;
                        // Refresh updates the cached process state before HasExited is read.
                        TheExecutables[j].Refresh();
                        if (TheExecutables[j].HasExited)
                        {
                            sStatus = "Stopped";
                        }
                        else
                        {
                            sStatus = "Running";
                        }
                        // j advances only after a successful executable row; a failure resets it
                        // in the catch.
                        j++;
                        SetStatusofItemInView(i, sStatus);
                    }
                }
                catch
                {
                    if (!BMGlobal.serviceControllers[i].IsService)
                        j = i - ServiceCount + 1;
                    // A row already marked "Not Installed" keeps that text instead of "Failed to
                    // start".
                    if (!listView1.Items[i].SubItems[1].Text.Equals("Not Installed"))
                        SetStatusofItemInView(i, "Failed to start");
                    success = false;
                }
                listView1.Update();

            }//End of for loop
            if (success)
            {
                StatusLabel.Text = "BridgeMaster Services started";
            }
            else
            {
                StatusLabel.Text = "Could not start BridgeMaster Service!";
            }
            Cursor.Current = Cursors.Arrow;

        }

        /// <summary>
        /// Stops executables first and then services, each in reverse of start order, and keeps
        /// StartAllButton disabled until DelayTimer fires.
        /// </summary>
        private void StopAllButton_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            StartAllButton.Enabled = false;
            StatusLabel.Text = "Stopping BridgeMaster Services...";
            StatusLabel.Update();
            //Do in reverse now that things are dependent
            for (int i = ExeCount - 1; i >= 0; i--)
            {
                try
                {
                    // Refresh is needed so HasExited reflects the live process and not a cached
                    // value.
                    TheExecutables[i].Refresh();
                    if (!TheExecutables[i].HasExited)
                    {

                        // HasExited is read right after Kill without waiting, so a process that
                        // has not finished exiting is shown as "Running" until polling corrects
                        // it.
                        TheExecutables[i].Kill();
                        string sStatus;
                        if (TheExecutables[i].HasExited)
                        {
                            sStatus = "Stopped";
                        }
                        else
                        {
                            sStatus = "Running";
                        }
                        // Executable i maps to list row ServiceCount + i.
                        SetStatusofItemInView(ServiceCount +i, sStatus);
                    }
                }
                catch
                {
                    // Any failure, such as a slot whose process was never started, is shown as
                    // "Stopped".
                    SetStatusofItemInView(ServiceCount +i, "Stopped");
                }
                listView1.Update();
            }
            for (int i = ServiceCount - 1; i >= 0; i--)
            {
                try
                {
                    if (!BMGlobal.serviceControllers[i].Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped))
                    {
                        BMGlobal.serviceControllers[i].Stop();
                        // WaitForStatus without a timeout blocks the UI thread until the service
                        // actually stops.
                        BMGlobal.serviceControllers[i].WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped);
                        // Failures are ignored in the catch, so the row keeps its last status
                        // until the next poll.
                        SetStatusofItemInView(i, BMGlobal.serviceControllers[i].Status.ToString());
                    }
                }
                catch
                {
                }
                listView1.Update();
            }
            StatusLabel.Text = "BridgeMaster Services stopped";
            // The timer is armed only if it is idle, so repeated stops do not restart the
            // countdown.
            if (!DelayTimer.Enabled)
            {
                // DelayAfterAllStopped is used as the interval in milliseconds before
                // StartAllButton is enabled again.
                DelayTimer.Interval = TheConfigData.DelayAfterAllStopped;
                DelayTimer.Enabled = true;
            }
            Cursor.Current = Cursors.Arrow;

        }

        protected delegate void UpdateDelegate(object sender, System.Timers.ElapsedEventArgs e);
        /// <summary>
        /// Runs on each polling tick. From the timer's worker thread it re-invokes itself on the UI
        /// thread. On the UI thread it compares each row's live status with the list view text and
        /// updates only rows that changed, with a tray balloon when the form is hidden.
        /// </summary>
        private void UpdateStatus(object sender, System.Timers.ElapsedEventArgs e)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.  
            // If these threads are different, it returns true.
            if (this.InvokeRequired)
            {
                try
                {
                    // Invoke blocks the timer thread until the UI thread finishes; exceptions,
                    // such as those thrown once the form is disposed, are discarded.
                    this.Invoke(new UpdateDelegate(this.UpdateStatus), new object[] { sender, e });
                }
                catch { }
            }
            else
            {

                string sStatus;
                bool UpdateConfigFile = false;
                for (int i = 0; i < ServiceCount + ExeCount; i++)
                {

                    try
                    {
                        if (BMGlobal.serviceControllers[i].IsService)
                        {
                            BMGlobal.serviceControllers[i].Refresh();
                            sStatus = BMGlobal.serviceControllers[i].Status.ToString();
                            // Comparing with the displayed text is what decides a change, so the
                            // row text works as the last known state.
                            if (!listView1.Items[i].SubItems[1].Text.Equals(sStatus))
                            {
                                UpdateConfigFile = true;
                                SetStatusofItemInView(i, sStatus);
                                // Balloon tips are shown only while the form is hidden in the
                                // tray.
                                if (!Visible) this.sysTray.ShowBalloonTip(BMGlobal.serviceControllers[i].ServiceName + " " + sStatus);
                                StatusLabel.Text = BMGlobal.serviceControllers[i].ServiceName + " is " + sStatus;
                                StatusLabel.Update();
                            }
                        }
                        else //Is an executable service
                        {
                            //check for process already running to prevent multiple launches

                            System.Diagnostics.Process[] Running = System.Diagnostics.Process.GetProcessesByName(BMGlobal.serviceControllers[i].ServiceName.Replace(".exe", ""));
                            if ((Running == null) || (Running.Length != 1))
                            {
                                // "Failed to start" stays in place while the process is absent, so
                                // a failed launch is not quietly relabelled "Stopped".
                                if (!listView1.Items[i].SubItems[1].Text.Equals("Failed to start"))
                                    sStatus = "Stopped";
                                else
                                    sStatus = "Failed to start";
                            }
                            else
                            {
                                // Polling only checks by name, so a process launched outside this
                                // panel also shows as "Running".
                                sStatus = "Running";
                            }

                            if (!listView1.Items[i].SubItems[1].Text.Equals(sStatus))
                            {
                                UpdateConfigFile = true;
                                SetStatusofItemInView(i, sStatus);
                                if (!Visible) this.sysTray.ShowBalloonTip(BMGlobal.serviceControllers[i].ServiceName + " " + sStatus);
                                StatusLabel.Text = BMGlobal.serviceControllers[i].ServiceName + " is " + sStatus;
                                StatusLabel.Update();
                            }

                        }

                    }
                    catch
                    {

                    }
                    #region Optimizer Code - calls garbage collector every n polling cycles to be easier on memory
                    // The counter advances once per row per tick, not once per tick.
                    gcCount++;
                    // Converts the update rate in milliseconds to seconds per tick. For example,
                    // UpdateRate 2000 gives 2, so the threshold is 60 / 2 = 30 and a collection
                    // runs on the 31st increment.
                    double nCyclesPerMinute = TheConfigData.UpdateRate / 1000;
                    // A zero quotient, from an update rate below 1000, is raised to 1 so the
                    // threshold becomes 60 instead of dividing by zero.
                    if (nCyclesPerMinute == 0) nCyclesPerMinute = 1;
                    if (gcCount > 60 / nCyclesPerMinute)
                    {
                        gcCount = 0;
                        System.GC.Collect();
                    }
                    #endregion

                }
                // The config file label is refreshed only when some row changed on this tick.
                if (UpdateConfigFile) ConfigFileLabel.Text = TheConfigData.RuntimeConfigFile;
                if (UpdateConfigFile) ConfigFileLabel.Update();
            }

        }
        /// <summary>
        /// Minimising moves the panel to the tray: the tray icon is shown and the window hidden, so
        /// it leaves the taskbar.
        /// </summary>
        private void Form1_SizeChanged(object sender, System.EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                // Change this property to make the System Tray control visible:
                sysTray.ShowInSysTray = true;
                Hide();
            }
        }
        /// <summary>
        /// Handles tray double-click by reversing Form1_SizeChanged: it hides the tray icon, shows
        /// the form and restores it from minimised.
        /// </summary>
        private void DoRestore(object sender, EventArgs e)
        {
            // Change this property to make the System Tray control invisible:
            sysTray.ShowInSysTray = false;
            if (!Visible)
            {
                Visible = true;
            }

            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            // Activate the form (bring it to the foreground)
            BringToFront();
        }
        #endregion

        /// <summary>
        /// Fires once: it disables itself and then lets the user start everything again.
        /// </summary>
        private void DelayTimer_Tick(object sender, EventArgs e)
        {
            DelayTimer.Enabled = false;
            StartAllButton.Enabled = true;
        }

        /// <summary>
        /// Opens the configurator, or brings an existing one to the front, using the same
        /// exactly-one-match rule as the executables.
        /// </summary>
        private void ConfigureButton_Click(object sender, EventArgs e)
        {//Need to make sure its not already running
            try
            {
                System.Diagnostics.Process[] Running = System.Diagnostics.Process.GetProcessesByName(TheConfigData.ConfigApp.Replace(".exe", ""));
                if ((Running == null) || (Running.Length != 1))
                {
                    // No separator is inserted, so ExecutablePath must already end with a
                    // backslash for this path to resolve.
                    BMConfigurator.StartInfo.FileName = TheConfigData.ExecutablePath + TheConfigData.ConfigApp;
                    BMConfigurator.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                    BMConfigurator.Start();
                }
                else
                {
                    // Adopting the found process replaces the Process built in the constructor.
                    BMConfigurator = Running[0];
                    if (BMConfigurator.HasExited)
                    {
                        BMConfigurator.Start();
                    }
                    else
                    {
                        //Already running - just bring to front
                        ShowWindow(BMConfigurator.MainWindowHandle, 1);
                    }

                }
            }
            catch
            {
                // Any launch or lookup failure ends in the same message box.
                MessageBox.Show("Cannot start BridgeMaster Configurator", "",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

        }

        /// <summary>
        /// Win32 call used to show another process's window by its handle.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

        private void selectNodeToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The product release number from ConfigData is what the dialog shows.
        /// </summary>
        private void aboutBridgeMasterControlPanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string AssemblyVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            AssemblyVersion = ConfigData.ProductReleaseNumber;
            MessageBox.Show("CalreLor - BridgeMaster Contol Panel, 2007-2021. Product Release: " + AssemblyVersion
            , "CalreLor BridgeMaster",
                MessageBoxButtons.OK, MessageBoxIcon.Information);

        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Closing the main form ends Application.Run in Main.
            Close();
        }

        /// <summary>
        /// Menu entry that reuses the log-view button's logic.
        /// </summary>
        private void currentLogFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            btnViewLogFile_Click(sender, e);
        }

        /// <summary>
        /// Resolves the current log file name and opens it with Process.Start; an empty name shows
        /// a hint to check that the service is running.
        /// </summary>
        private void btnViewLogFile_Click(object sender, EventArgs e)
        {
            try
            {
                // true asks GetLogFileName to show its own error box if the lookup throws.
                GetLogFileName(true);
                if (LogFileName.Length < 1)
                {
                    MessageBox.Show("Could not get current Log File Name, verify BridgeMaster Service is running!",
                        "CalreLor BridgeMasterControlPanel",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                else
                {
                    try
                    {
                        // Opening a file path this way relies on the system's file association for
                        // that extension.
                        System.Diagnostics.Process.Start(LogFileName);
                    }
                    catch
                    {
                        MessageBox.Show("Could not open Log File!",
                            "CalreLor BridgeMasterControlPanel",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch
            {
                MessageBox.Show("Error opening Log File!",
                "CalreLor BridgeMasterControlPanel",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Sets bRunningLogService when a running service named exactly "BM Logger Service" is
        /// among the service rows. Only when none is found does it copy CurrentLogFile from the
        /// configuration into LogFileName; otherwise LogFileName keeps its previous value.
        /// </summary>
        private void GetLogFileName(bool bPromptMsgBox)
        {
            try
            {
                bRunningLogService = false;
                // Only indexes below ServiceCount are checked, because executable rows can never
                // be this service.
                for (int i = 0; i < ServiceCount; i++)
                {
                    // Reading Status on a service that cannot be queried throws, which jumps to
                    // the catch and leaves LogFileName unchanged.
                    if ((BMGlobal.serviceControllers[i].ServiceName == "BM Logger Service") &&
                         (BMGlobal.serviceControllers[i].IsService) &&
                         (BMGlobal.serviceControllers[i].Status == System.ServiceProcess.ServiceControllerStatus.Running))
                    {
                        bRunningLogService = true;
                    }
                    // Stops scanning at the first running match.
                    if (bRunningLogService) break;
                }
                if (!bRunningLogService)
                {
                    LogFileName = TheConfigData.CurrentLogFile;
                }
            }
            catch
            {
                if (bPromptMsgBox)
                {
                    MessageBox.Show("Error opening Log File!",
                    "CalreLor BridgeMasterControlPanel",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Lets the user browse to any log file, starting in the configured log folder, and opens
        /// the chosen file.
        /// </summary>
        private void selectLogFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sLogFileName = "";
            string sLogFilePath = "";
            try
            {
                sLogFilePath = TheConfigData.LogFilePath;
                // The configured path is trimmed so stray spaces do not spoil InitialDirectory.
                sLogFilePath = sLogFilePath.Trim();

                // Displays an OpenFileDialog so the user can select a log file.
                openFileDialog1.InitialDirectory = sLogFilePath;
                // Clears the placeholder name set in the designer so the dialog opens with an
                // empty file box.
                openFileDialog1.FileName = "";
                // Filter index 1 selects the first pair, "*.log", as the default filter.
                openFileDialog1.Filter = "BridgeMaster Log files (*.log)|*.log|Text files (*.txt)|*.txt|All files (*.*)|*.*";
                openFileDialog1.FilterIndex = 1;
                openFileDialog1.Title = "Please select a log file to view";
                openFileDialog1.Multiselect = false;
                openFileDialog1.AddExtension = true;
                openFileDialog1.DefaultExt = "log";
                // RestoreDirectory puts the process's current directory back after the dialog
                // closes.
                openFileDialog1.RestoreDirectory = true;

                // Show the Dialog.
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    sLogFileName = openFileDialog1.FileName;
                }
                else
                {
                    // Cancelling the dialog quietly ends the handler.
                    return;
                }


                if (sLogFileName.Length < 1)
                {
                    MessageBox.Show("Could not get Log File Name!",
                        "CalreLor BridgeMasterControlPanel",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                else
                {
                    try
                    {
                        // Opened through its file association like the current log; the failure
                        // text below mentions notepad.
                        System.Diagnostics.Process.Start(sLogFileName);
                    }
                    catch
                    {
                        MessageBox.Show("Could not open Log File using notepad!",
                            "CalreLor BridgeMasterControlPanel",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch
            {
                MessageBox.Show("Error opening Log File!",
                "CalreLor BridgeMasterControlPanel",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }

        /// <summary>
        /// Forwards to the shared log-view logic used by the menu item.
        /// </summary>
        private void ViewLogFileButton_Click(object sender, EventArgs e)
        {
            btnViewLogFile_Click(sender, e);
        }




    }//End of class Form1

}
