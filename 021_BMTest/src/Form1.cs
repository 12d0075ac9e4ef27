/*
 * A Windows Forms test client that connects to a BridgeMaster service through COM link objects,
 * then reads and writes one named link value. Connect creates the client object and opens it with
 * the connector name, which hands back the data link. It then polls until the data link reports a
 * connection, and only after that are Read, Write and Start enabled. Read and the one-second timer
 * both go through ReadDataLink, which fills the value and quality boxes; Write parses those same
 * boxes into a value and a quality, then polls for the write result. BMClient and BMData are the
 * state all handlers share, and Disconnect releases the data link before closing the client.
 */
#pragma warning disable 109
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace BMTest
{
    /// <summary>
    /// Every handler reaches the service through the public link fields below, and a null BMClient
    /// or BMData is how each one decides that no connection is open.
    /// </summary>
    [DesignerGenerated()]
    public class Form1 : Form
    {
        #region Windows ufunc
        // Windows Hilfsfunktionen werden hier deklariert.
        // Windows support functions declaration
        private System.ComponentModel.IContainer components;
        public BRIDGEMASTERSERVICELib.OPCConfigLink BMCfg;
        /// <summary>
        /// Filled by BMClient.Open through its ref parameter, and set back to null by the
        /// disconnect handler.
        /// </summary>
        public BRIDGEMASTERSERVICELib.OPCDataLink BMData;
        /// <summary>
        /// Created fresh on every Connect click and set to null by the disconnect handler, so its
        /// nullness is part of each handler's connected check.
        /// </summary>
        public BRIDGEMASTERSERVICELib.OPCClientLink BMClient;
        /// <summary>
        /// Holds a weak reference to every constructed Form1, so an entry never keeps a closed form
        /// alive; only __ENCAddToList writes to it.
        /// </summary>
        private static List<WeakReference> __ENCList = new List<WeakReference>();
        #endregion

        #region Windows Init
        [System.Diagnostics.DebuggerNonUserCode()]
        public Form1()
        {
            // Load is subscribed before InitializeComponent runs. InitializeComponent assigns each
            // control through the properties below, and those setters attach the Click and Tick
            // handlers, so events are wired before the form is shown.
            Load += Form1_Load;
            __ENCAddToList(this);
            InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        private static void __ENCAddToList(object value)
        {
            // The list is static and shared by every instance, so the sweep and the add run under
            // one lock.
            lock (__ENCList)
            {
                // Dead references are swept only when the list is full. For example, with Count
                // and Capacity both 4 and two forms still alive, the sweep keeps 2 entries and
                // sets Capacity to 2, and the Add below then grows the list again.
                if (__ENCList.Count == __ENCList.Capacity)
                {
                    // Perform a sweep and remove all non-alive weak references.
                    int index = 0;
                    for (int i = 0; i < __ENCList.Count; i++)
                    {
                        WeakReference reference = __ENCList[i];
                        if (reference.IsAlive)
                        {
                            // Compacts in place: each live entry moves down to the next free slot,
                            // so the live entries keep their order.
                            if (i != index)
                                __ENCList[index] = __ENCList[i];
                            index += 1;
                        }
                    }
                    // Everything from index onward is either dead or already copied down, so it is
                    // dropped and the capacity shrinks to match.
                    __ENCList.RemoveRange(index, __ENCList.Count - index);
                    __ENCList.Capacity = __ENCList.Count;
                }
                // For a reference type such as a form, GetObjectValue returns the same reference,
                // so the weak reference points at this form.
                __ENCList.Add(new WeakReference(RuntimeHelpers.GetObjectValue(value)));
            }
        }

        /// <summary>
        /// Timer1 is created with the components container, so disposing the container also
        /// disposes the timer; base.Dispose then handles the controls.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        // Das Windows Forms Designe wird fur dem Modifizieren benotigt.
        // Es kann mit dem Windows Forms Designer modifiziert werden.
        // Verwenden Sie nicht den Code-Editor zur Bearbeitung.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.btnConnect = new Button();
            this.Label1 = new Label();
            this.ConnectorName = new TextBox();
            this.Status = new TextBox();
            this.LinkName = new TextBox();
            this.Label2 = new Label();
            this.txtValue = new TextBox();
            this.Label3 = new Label();
            this.txtQuality = new TextBox();
            this.Label4 = new Label();
            this.btnRead = new Button();
            this.btnWrite = new Button();
            this.btnDisconnect = new Button();
            this.CkBoxIsASide = new CheckBox();
            this.Label5 = new Label();
            this.btnStart = new Button();
            this.btnStop = new Button();
            this.Timer1 = new Timer(this.components);
            this.SuspendLayout();
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(310, 19);
            this.btnConnect.Margin = new Padding(2);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(93, 26);
            this.btnConnect.TabIndex = 0;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Location = new System.Drawing.Point(9, 23);
            this.Label1.Margin = new Padding(2, 0, 2, 0);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(90, 13);
            this.Label1.TabIndex = 1;
            this.Label1.Text = "Connector Name:";
            // 
            // ConnectorName
            // 
            this.ConnectorName.Location = new System.Drawing.Point(110, 23);
            this.ConnectorName.Margin = new Padding(2);
            this.ConnectorName.Name = "ConnectorName";
            this.ConnectorName.Size = new System.Drawing.Size(187, 20);
            this.ConnectorName.TabIndex = 2;
            this.ConnectorName.Text = "Connector1";
            // 
            // Status
            // 
            this.Status.Location = new System.Drawing.Point(50, 204);
            this.Status.Margin = new Padding(2);
            this.Status.Multiline = true;
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(498, 107);
            this.Status.TabIndex = 3;
            // 
            // LinkName
            // 
            this.LinkName.Location = new System.Drawing.Point(110, 71);
            this.LinkName.Margin = new Padding(2);
            this.LinkName.Name = "LinkName";
            this.LinkName.Size = new System.Drawing.Size(187, 20);
            this.LinkName.TabIndex = 5;
            this.LinkName.Text = "Link1";
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.Location = new System.Drawing.Point(38, 71);
            this.Label2.Margin = new Padding(2, 0, 2, 0);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(61, 13);
            this.Label2.TabIndex = 4;
            this.Label2.Text = "Link Name:";
            // 
            // txtValue
            // 
            this.txtValue.Location = new System.Drawing.Point(50, 112);
            this.txtValue.Margin = new Padding(2);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(498, 20);
            this.txtValue.TabIndex = 7;
            // 
            // Label3
            // 
            this.Label3.AutoSize = true;
            this.Label3.Location = new System.Drawing.Point(9, 112);
            this.Label3.Margin = new Padding(2, 0, 2, 0);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(37, 13);
            this.Label3.TabIndex = 6;
            this.Label3.Text = "Value:";
            // 
            // txtQuality
            // 
            this.txtQuality.Location = new System.Drawing.Point(50, 135);
            this.txtQuality.Margin = new Padding(2);
            this.txtQuality.Name = "txtQuality";
            this.txtQuality.Size = new System.Drawing.Size(217, 20);
            this.txtQuality.TabIndex = 9;
            // 
            // Label4
            // 
            this.Label4.AutoSize = true;
            this.Label4.Location = new System.Drawing.Point(9, 140);
            this.Label4.Margin = new Padding(2, 0, 2, 0);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(42, 13);
            this.Label4.TabIndex = 8;
            this.Label4.Text = "Quality:";
            // 
            // btnRead
            // 
            this.btnRead.Location = new System.Drawing.Point(310, 140);
            this.btnRead.Margin = new Padding(2);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(93, 28);
            this.btnRead.TabIndex = 10;
            this.btnRead.Text = "Read";
            this.btnRead.UseVisualStyleBackColor = true;
            // 
            // btnWrite
            // 
            this.btnWrite.Location = new System.Drawing.Point(422, 140);
            this.btnWrite.Margin = new Padding(2);
            this.btnWrite.Name = "btnWrite";
            this.btnWrite.Size = new System.Drawing.Size(93, 28);
            this.btnWrite.TabIndex = 11;
            this.btnWrite.Text = "Write";
            this.btnWrite.UseVisualStyleBackColor = true;
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Location = new System.Drawing.Point(422, 20);
            this.btnDisconnect.Margin = new Padding(2);
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(93, 25);
            this.btnDisconnect.TabIndex = 12;
            this.btnDisconnect.Text = "Disconnect";
            this.btnDisconnect.UseVisualStyleBackColor = true;
            // 
            // CkBoxIsASide
            // 
            this.CkBoxIsASide.AutoSize = true;
            this.CkBoxIsASide.Checked = true;
            this.CkBoxIsASide.CheckState = CheckState.Checked;
            this.CkBoxIsASide.Location = new System.Drawing.Point(310, 180);
            this.CkBoxIsASide.Margin = new Padding(2);
            this.CkBoxIsASide.Name = "CkBoxIsASide";
            this.CkBoxIsASide.Size = new System.Drawing.Size(133, 17);
            this.CkBoxIsASide.TabIndex = 13;
            this.CkBoxIsASide.Text = "Direct R/W to A Side?";
            this.CkBoxIsASide.UseVisualStyleBackColor = true;
            // 
            // Label5
            // 
            this.Label5.AutoSize = true;
            this.Label5.Location = new System.Drawing.Point(7, 251);
            this.Label5.Margin = new Padding(2, 0, 2, 0);
            this.Label5.Name = "Label5";
            this.Label5.Size = new System.Drawing.Size(40, 13);
            this.Label5.TabIndex = 14;
            this.Label5.Text = "Status:";
            // 
            // btnStart
            // 
            this.btnStart.Enabled = false;
            this.btnStart.Location = new System.Drawing.Point(310, 67);
            this.btnStart.Margin = new Padding(2);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(93, 26);
            this.btnStart.TabIndex = 15;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            // 
            // btnStop
            // 
            this.btnStop.Enabled = false;
            this.btnStop.Location = new System.Drawing.Point(422, 67);
            this.btnStop.Margin = new Padding(2);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(93, 26);
            this.btnStop.TabIndex = 16;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(566, 329);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.Label5);
            this.Controls.Add(this.CkBoxIsASide);
            this.Controls.Add(this.btnDisconnect);
            this.Controls.Add(this.btnWrite);
            this.Controls.Add(this.btnRead);
            this.Controls.Add(this.txtQuality);
            this.Controls.Add(this.Label4);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.Label3);
            this.Controls.Add(this.LinkName);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Status);
            this.Controls.Add(this.ConnectorName);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.btnConnect);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(2);
            this.Name = "Form1";
            this.Text = "BridgeMaster Client Test";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Link-Definition für btnConnect
        /// </summary>
        private Button _btnConnect;

        /// <summary>
        /// Each event-bearing control is exposed through a property whose setter moves the handler
        /// from the old control to the new one. Assigning a different button here therefore keeps
        /// btnConnect_Click attached to whichever button is current.
        /// </summary>
        internal virtual Button btnConnect
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _btnConnect;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // A new delegate is built on each set, but removal still works because delegates
                // compare equal when they share the same target and method.
                EventHandler withEventsField__btnConnect_Click = new EventHandler(btnConnect_Click);
                if (_btnConnect != null)
                {
                    _btnConnect.Click -= withEventsField__btnConnect_Click;
                }

                // The field is replaced between the detach and the attach, so the old control
                // loses the handler and the new one gains it; assigning null just detaches.
                _btnConnect = value;
                if (_btnConnect != null)
                {
                    _btnConnect.Click += withEventsField__btnConnect_Click;
                }
            }
        }


        /// <summary>
        /// Link-Definition für Label1
        /// </summary>
        private Label _Label1;

        internal virtual Label Label1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label1;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label1 = value;
            }
        }


        /// <summary>
        /// Link-Definition für ConnectorName
        /// </summary>
        private TextBox _ConnectorName;

        internal virtual TextBox ConnectorName
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _ConnectorName;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _ConnectorName = value;
            }
        }


        /// <summary>
        /// Link-Definition für Status
        /// </summary>
        private TextBox _Status;

        internal virtual TextBox Status
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Status;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Status = value;
            }
        }


        /// <summary>
        /// Link-Definition für LinkName
        /// </summary>
        private TextBox _LinkName;

        internal virtual TextBox LinkName
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _LinkName;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _LinkName = value;
            }
        }


        /// <summary>
        /// Link-Definition für Label2
        /// </summary>
        private Label _Label2;

        internal virtual Label Label2
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label2;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label2 = value;
            }
        }


        /// <summary>
        /// Link-Definition für txtValue
        /// </summary>
        private TextBox _txtValue;

        internal virtual TextBox txtValue
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _txtValue;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _txtValue = value;
            }
        }


        /// <summary>
        /// Link-Definition für Label3
        /// </summary>
        private Label _Label3;

        internal virtual Label Label3
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label3;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label3 = value;
            }
        }


        /// <summary>
        /// Link-Definition für txtQuality
        /// </summary>
        private TextBox _txtQuality;

        internal virtual TextBox txtQuality
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _txtQuality;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _txtQuality = value;
            }
        }


        /// <summary>
        /// Link-Definition für Label4
        /// </summary>
        private Label _Label4;

        internal virtual Label Label4
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label4;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label4 = value;
            }
        }


        /// <summary>
        /// Link-Definition für btnRead
        /// </summary>
        private Button _btnRead;

        internal virtual Button btnRead
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _btnRead;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Same rewiring as btnConnect, routing Click to btnRead_Click.
                EventHandler withEventsField__btnRead_Click = new EventHandler(btnRead_Click);
                if (_btnRead != null)
                {
                    _btnRead.Click -= withEventsField__btnRead_Click;
                }

                _btnRead = value;
                if (_btnRead != null)
                {
                    _btnRead.Click += withEventsField__btnRead_Click;
                }
            }
        }


        /// <summary>
        /// Link-Definition für btnWrite
        /// </summary>
        private Button _btnWrite;

        internal virtual Button btnWrite
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _btnWrite;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Same rewiring, routing Click to btnWrite_Click.
                EventHandler withEventsField__btnWrite_Click = new EventHandler(btnWrite_Click);
                if (_btnWrite != null)
                {
                    _btnWrite.Click -= withEventsField__btnWrite_Click;
                }

                _btnWrite = value;
                if (_btnWrite != null)
                {
                    _btnWrite.Click += withEventsField__btnWrite_Click;
                }
            }
        }


        /// <summary>
        /// Link-Definition für btnDisconnect
        /// </summary>
        private Button _btnDisconnect;

        internal virtual Button btnDisconnect
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _btnDisconnect;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Same rewiring, routing Click to btnDisconnect_Click.
                EventHandler withEventsField__btnDisconnect_Click = new EventHandler(btnDisconnect_Click);
                if (_btnDisconnect != null)
                {
                    _btnDisconnect.Click -= withEventsField__btnDisconnect_Click;
                }

                _btnDisconnect = value;
                if (_btnDisconnect != null)
                {
                    _btnDisconnect.Click += withEventsField__btnDisconnect_Click;
                }
            }
        }


        /// <summary>
        /// Link-Definition für CkBoxIsASide
        /// </summary>
        private CheckBox _CkBoxIsASide;

        internal virtual CheckBox CkBoxIsASide
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _CkBoxIsASide;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _CkBoxIsASide = value;
            }
        }


        /// <summary>
        /// Link-Definition für Label5
        /// </summary>
        private Label _Label5;

        internal virtual Label Label5
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label5;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label5 = value;
            }
        }


        /// <summary>
        /// Link-Definition für btnStart
        /// </summary>
        private Button _btnStart;

        internal virtual Button btnStart
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _btnStart;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Same rewiring, routing Click to btnStart_Click.
                EventHandler withEventsField__btnStart_Click = new EventHandler(btnStart_Click);
                if (_btnStart != null)
                {
                    _btnStart.Click -= withEventsField__btnStart_Click;
                }

                _btnStart = value;
                if (_btnStart != null)
                {
                    _btnStart.Click += withEventsField__btnStart_Click;
                }
            }
        }


        /// <summary>
        /// Link-Definition für btnStop
        /// </summary>
        private Button _btnStop;

        internal virtual Button btnStop
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _btnStop;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Same rewiring, routing Click to btnStop_Click.
                EventHandler withEventsField__btnStop_Click = new EventHandler(btnStop_Click);
                if (_btnStop != null)
                {
                    _btnStop.Click -= withEventsField__btnStop_Click;
                }

                _btnStop = value;
                if (_btnStop != null)
                {
                    _btnStop.Click += withEventsField__btnStop_Click;
                }
            }
        }


        /// <summary>
        /// Link-Definition für Timer1
        /// </summary>
        private Timer _Timer1;

        internal virtual Timer Timer1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Timer1;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Same rewiring for the timer, except that Tick is moved to Timer1_Tick so the
                // polling read follows whichever timer is assigned.
                EventHandler withEventsField__Timer1_Tick = new EventHandler(Timer1_Tick);
                if (_Timer1 != null)
                {
                    _Timer1.Tick -= withEventsField__Timer1_Tick;
                }

                _Timer1 = value;
                if (_Timer1 != null)
                {
                    _Timer1.Tick += withEventsField__Timer1_Tick;
                }
            }
        }
        #endregion


        /// <summary>
        /// Builds a new client, opens it to obtain BMData, and then polls BMData.Connect until it
        /// reports a connection or the attempts run out. The button states change only on a
        /// successful connection or an exception.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            long iErr;
            string szUser;
            string szPassword;
            double waitCount;
            // The catch below takes every exception, so the cursor is set back to the arrow on
            // both the success path and the failure path.
            Cursor = Cursors.WaitCursor;
            try
            {
                // instanziere auf jeden Fall das Client-Objekt
                // always instantiate the client object
                BMClient = new BRIDGEMASTERSERVICELib.OPCClientLinkClass();

                if (BMClient != null)
                {
                    // This fixed two-second pause runs on the UI thread before Open, so the form
                    // does not respond during it.
                    System.Threading.Thread.Sleep(2000);
                    szUser = "User";
                    szPassword = "pwd";

                    // Connecten des Client Service Subcomponent
                    // Open the client service subcomponent
                    iErr = BMClient.Open(szUser, szPassword, ConnectorName.Text, ref BMData);
                    // Open returns 0 on success and hands back the data link through its ref
                    // argument. A nonzero code is shown as a number, and Update repaints the box
                    // at once because the handler has not yet returned to the message loop.
                    if (iErr != 0L)
                    {
                        Status.Text = "Could not connect to BridgeMaster Service! Error: " + iErr.ToString();
                        Status.Update();
                    }
                    else
                    {
                        // If Open returns 0 but BMData is still null, neither the status text nor
                        // the buttons change.
                        if (BMData != null)
                        {
                            // 50 attempts with a 500 ms sleep each bound the wait to about 25
                            // seconds, plus whatever time each Connect call itself takes.
                            waitCount = 50;
                            Status.Text = "Attempting connection to BridgeMaster Service";
                            Status.Update();
                            // The non-short-circuit & evaluates IsConnected on every pass. The
                            // loop ends on whichever comes first, a connection or waitCount
                            // reaching 0; the Connect return code is stored, but the outcome is
                            // judged only by IsConnected.
                            while (!BMData.IsConnected & waitCount > 0)
                            {
                                Status.Text += ".";
                                Status.Update();
                                waitCount -= 1;
                                iErr = BMData.Connect();
                                System.Threading.Thread.Sleep(500);
                            }
                            // The final IsConnected check, not the loop counter, decides between
                            // success and the timed-out message.
                            if (BMData.IsConnected)
                            {
                                Status.Text = "Connected to <" + BMData.ConnectionName + ">";
                                btnConnect.Enabled = false;
                                ConnectorName.Enabled = false;
                                btnDisconnect.Enabled = true;
                                btnRead.Enabled = true;
                                btnWrite.Enabled = true;
                                // btnStop stays disabled here; only btnStart_Click enables it.
                                btnStart.Enabled = true;
                            }
                            else
                            {
                                Status.Text = "Timed-out, could not Connect to <" + BMData.ConnectionName + ">";
                            }
                        }
                    }
                }
                else
                {
                    Status.Text = "No Connection";
                    btnConnect.Enabled = true;
                    ConnectorName.Enabled = true;
                    btnDisconnect.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // On any exception from creating the client, opening it or connecting, the message
                // is shown and Connect becomes clickable again.
                Status.Text = ex.Message;
                btnConnect.Enabled = true;
                btnDisconnect.Enabled = false;
            }
            Cursor = Cursors.Arrow;
        }


        /// <summary>
        /// ReadDataLink reports its own errors in Status; this catch covers anything it lets
        /// escape.
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e)
        {
            try
            {
                ReadDataLink();
            }

            catch (Exception ex)
            {
                Status.Text = ex.Message;
            }
        }


        /// <summary>
        /// Reads the trimmed link name from BMData on the side chosen by the checkbox. On success
        /// it writes the value and quality to their boxes; on a nonzero code it writes a message to
        /// Status instead. Both the button and the timer call it.
        /// </summary>
        private void ReadDataLink()
        {
            int iQuality = default;
            object wValue = new object();
            long iErr = 0L;
            // The checkbox is read before the try, so an exception here reaches the caller's catch
            // instead of the one below.
            bool IsASide = CkBoxIsASide.Checked;
            bool IsFirstIn;

            try
            {
                // A name that is empty or only whitespace stops the read and moves focus back to
                // the box.
                if (Strings.Trim(LinkName.Text).Length < 1)
                {
                    Status.Text = "Please enter a TagMap/LinkName";
                    LinkName.Focus();
                    return;
                }

                // The trimmed name is written back, so the box shows exactly the key that is sent.
                LinkName.Text = LinkName.Text.Trim();


                // Both link objects must be non-null to read. Either one missing gives the same
                // not-connected message.
                if (BMClient != null)
                {
                    if (BMData != null)
                    {
                        // Call the function 
                        iErr = BMData.ReadValue(LinkName.Text, IsASide, ref wValue, ref iQuality);

                        // check the error code 
                        if (iErr == 0L)
                        {
                            // check the return value - could be a variant (array)
                            if (wValue != null)
                            {
                                var dataType = wValue.GetType();
                                // Array elements are joined with ", " between brackets. For
                                // example, elements 1, 2 and 3 give "[ 1, 2, 3 ]", and an empty
                                // array gives "[  ]" with two spaces.
                                if (wValue is Array)
                                {
                                    txtValue.Text = "[ ";
                                    IsFirstIn = true;
                                    foreach (var item in (Array)wValue)
                                    {
                                        if (IsFirstIn)
                                        {
                                            IsFirstIn = false;
                                            txtValue.Text += Convert.ToString(item);
                                        }
                                        else
                                        {
                                            txtValue.Text += ", " + Convert.ToString(item);
                                        }
                                    }

                                    txtValue.Text += " ]";
                                }
                                else
                                {
                                    txtValue.Text = wValue.ToString();
                                }
                            }
                            else
                            {
                                // A null value that comes back with a success code is shown as the
                                // text Nothing.
                                txtValue.Text = "Nothing";
                            }

                            // The quality box is also the input for WriteValue, so the text placed
                            // here by a read becomes the quality of the next write unless it is
                            // edited.
                            txtQuality.Text = Globals.GetQualityString(iQuality);
                            Status.Text = "Function completely successfully";
                        }
                        else
                        {
                            // error
                            if (iErr == -1073479663L)
                                Status.Text = "Link Not Found";
                            else if (iErr == -1073479674L) // OPC_E_BADRIGHTS: write not allowed
                                Status.Text = "No permission to write";
                            else if (iErr == -1073479672L) // OPC_E_INVALIDITEMID = 0xC0040008
                                Status.Text = "OPC Tag is Invalid";
                            else
                                Status.Text = "Err: " + Conversions.ToString(iErr) + "";
                        }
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
                Status.Text = ex.Message;
            }
        }


        /// <summary>
        /// Releases the data link before closing the client; each step runs only if its object is
        /// non-null and then clears it. A second click finds both null and only resets the buttons
        /// and the timer.
        /// </summary>
        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            try
            {
                if (BMData != null)
                {
                    BMData.Disconnect();
                    BMData = null;
                    Status.Text = "Disconnected";
                    btnConnect.Enabled = true;
                    ConnectorName.Enabled = true;
                    btnDisconnect.Enabled = false;
                }

                if (BMClient != null)
                {
                    // Close gets the current connector box text. That box stays disabled while
                    // connected, so the text is still the name that was used at Open.
                    BMClient.Close(ConnectorName.Text);
                    BMClient = null;
                    Status.Text = "Disconnected!";
                    btnConnect.Enabled = true;
                    ConnectorName.Enabled = true;
                    btnDisconnect.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Status.Text = ex.Message;
                btnConnect.Enabled = true;
                ConnectorName.Enabled = true;
                btnDisconnect.Enabled = false;
            }

            // These run after the try/catch, so the data buttons and the polling timer are
            // switched off whether or not the disconnect calls threw.
            btnRead.Enabled = false;
            btnWrite.Enabled = false;
            btnStart.Enabled = false;
            btnStop.Enabled = false;
            Timer1.Enabled = false;
        }


        /// <summary>
        /// Turns txtQuality into a numeric quality, sends the write, then polls GetWriteResult
        /// until the result leaves the pending code or the attempts run out. Nothing is written and
        /// Status is left unchanged when either link object is null.
        /// </summary>
        private void WriteValue(string szAppKey, object wValue, bool IsASide)
        {
            int waitCount;
            long iErr;
            long quality;
            string qty;
            object wVal;
            try
            {
                if (BMClient != null)
                {
                    if (BMData != null)
                    {
                        wVal = wValue;
                        qty = txtQuality.Text;
                        // Numeric text is used as-is, and fractional text is rounded by
                        // Conversions.ToLong. GOOD, UNCERTAIN and BAD match in any letter case and
                        // map to 192, 64 and 0. Any other text, including an empty box, falls back
                        // to 192; for example "Uncertain" gives 64 and "ok" gives 192.
                        if (Information.IsNumeric(qty))
                            quality = Conversions.ToLong(qty);
                        else if (Operators.CompareString(Strings.UCase(qty), "GOOD", TextCompare: false) == 0)
                            quality = 192L;
                        else if (Operators.CompareString(Strings.UCase(qty), "UNCERTAIN", TextCompare: false) == 0)
                            quality = 64L;
                        else if (Operators.CompareString(Strings.UCase(qty), "BAD", TextCompare: false) == 0)
                            quality = 0L;
                        else
                            quality = 192L;
                        // Invalidate only schedules a repaint, unlike the Update used elsewhere,
                        // so with the sleep that follows on the UI thread this text may not be
                        // drawn before the write runs.
                        Status.Text = "Waiting for Write to complete...";
                        Status.Invalidate();
                        System.Threading.Thread.Sleep(500);
                        // Aufruf der Funktion
                        iErr = BMData.WriteValue(szAppKey, IsASide, wVal, checked((int)quality));
                        // A nonzero code from the write call is reported here, and the result
                        // polling below is skipped.
                        if (iErr != 0L)
                        {
                            if (iErr == -1073479663L)
                                Status.Text = "AppKey Tag Not Found";
                            else if (iErr == -1073479674L) // OPC_E_BADRIGHTS: write not allowed
                                Status.Text = "Group permission does not allow writes or tag is not writeable!";
                            else if (iErr == -1073479672L) // OPC_E_INVALIDITEMID = 0xC0040008
                                Status.Text = "OPC Tag is Invalid";
                            else
                                Status.Text = "Error: " + Conversions.ToString(iErr) + "";
                        }

                        if (iErr == 0L)
                        {
                            // GetWriteResult is called once, then up to 10 more times 500 ms apart
                            // while it keeps returning -2147483638. That bounds the wait to about
                            // 5 seconds, and if the code is still pending at the end, the Status
                            // text reports a timed-out write.
                            waitCount = 10;
                            iErr = BMData.GetWriteResult(szAppKey, IsASide);
                            while (iErr == -2147483638L & waitCount > 0)
                            {
                                iErr = BMData.GetWriteResult(szAppKey, IsASide);
                                System.Threading.Thread.Sleep(500);
                                waitCount -= 1;
                            }

                            if (iErr != 0L)
                            {
                                if (iErr == -1073479663L)
                                    Status.Text = "LinkName Not Found";
                                else if (iErr == -1073479674L) // OPC_E_BADRIGHTS: write not allowed
                                    Status.Text = "Group permission does not allow writes or tag is not writeable!";
                                else if (iErr == -1073479672L) // OPC_E_INVALIDITEMID = 0xC0040008
                                    Status.Text = "OPC Tag is Invalid";
                                else if (iErr == -2147467259L)
                                    Status.Text = "Operation Failed, Unspecified Error";
                                else if (iErr == -2147483638L)
                                    Status.Text = "Write Operation Timed-Out";
                                else
                                    Status.Text = "Write Error: " + Conversions.ToString(iErr) + "";
                            }
                            else
                            {
                                Status.Text = "Write was successful!";
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Status.Text = ex.Message;
            }
        }


        /// <summary>
        /// Checks the link name and that both link objects exist, then converts the value text and
        /// hands it to WriteValue with the side chosen by the checkbox. Unlike a read, it does not
        /// write the trimmed name back to the box.
        /// </summary>
        private void btnWrite_Click(object sender, EventArgs e)
        {
            bool IsASide = CkBoxIsASide.Checked;
            string sKey;
            object pdata;
            if (Strings.Trim(LinkName.Text).Length < 1)
                Status.Text = "Please enter a Tag/LinkName";
            else
            {
                try
                {
                    sKey = LinkName.Text.Trim();
                    if (BMClient != null)
                    {
                        if (BMData != null)
                        {
                            // Text that IsNumeric accepts is sent as a single-precision float; for
                            // example "12.5" becomes 12.5f. Any other text, such as "abc", is sent
                            // as the string itself.
                            if (Information.IsNumeric(txtValue.Text))
                                pdata = System.Convert.ToSingle(txtValue.Text);
                            else
                            {
                                pdata = txtValue.Text;
                            }

                            WriteValue(sKey, pdata, IsASide);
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
        /// Starts polling: every 1000 ms the timer calls ReadDataLink. The button states are
        /// swapped so only Stop is available.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            Timer1.Interval = 1000;
            Timer1.Enabled = true;
            Timer1.Start();
            btnStart.Enabled = false;
            btnStop.Enabled = true;
        }


        /// <summary>
        /// Stops the polling reads; a tick already being handled still completes.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            Timer1.Enabled = false;
            Timer1.Stop();
            btnStart.Enabled = true;
            btnStop.Enabled = false;
        }


        /// <summary>
        /// Sets the button states for the disconnected case. Start and Stop keep the disabled state
        /// given to them in InitializeComponent.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            btnConnect.Enabled = true;
            ConnectorName.Enabled = true;
            btnDisconnect.Enabled = false;
            btnRead.Enabled = false;
            btnWrite.Enabled = false;
        }


        /// <summary>
        /// Each tick repeats the Read button's work, so while polling is on the value, quality and
        /// status boxes are overwritten once per second.
        /// </summary>
        private void Timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                ReadDataLink();
            }

            catch (Exception ex)
            {
                Status.Text = ex.Message;
            }
        }
    }
}
