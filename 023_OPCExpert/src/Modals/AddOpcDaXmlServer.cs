/*
 * A modal dialog adds an OPC XML-DA server, given by an endpoint URL and an optional vendor name.
 * On load, the URL list is filled with known endpoints, and every "localhost" in them is replaced
 * by the host computer's BrowsePath. Choosing a list entry looks up its vendor. OK builds a
 * ServerInfo of type DAXML from the URL and vendor, which the caller reads after DialogResult.OK.
 * Check Port parses the URL and has EComputer test its host and port. If nothing responds on a
 * remote host, it pings the host to tell an unreachable computer from a port with no listener.
 */
using CommonInterfaces.Modals;
using Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace OPCExpert.Modals
{
    public class AddOpcDaXmlServer : Form
    {
        private Button btn_cancel;
        private Button btn_ok;
        private GroupBox groupBox1;
        private ComboBox cmb_url;
        private Label label2;
        private Label label1;
        private ComboBox cb_vendor;
        private Button btn_checkPort;

        public string URL { get => cmb_url.Text; set => cmb_url.Text = value; }
        /// <summary>
        /// Stays at whatever the caller left it, normally null, until OK passes the URL check.
        /// </summary>
        public CommonInterfaces.Utilities.ServerInfo ServerInfo { get; set; }

        /// <summary>
        /// Used only on load to replace "localhost" in the known endpoints.
        /// </summary>
        private EComputer HostComputer { get; set; }

        private IContainer components = null;

        public AddOpcDaXmlServer(EComputer hostComputer)
        {
            InitializeComponent();

            HostComputer = hostComputer;
        }

        private void AddOpcDaXmlServer_Load(object sender, EventArgs e)
        {
            foreach (var endpoint in CommonInterfaces.OpcDaXmlVendors.GetKnownEndpoints())
            {
                cmb_url.Items.Add(endpoint.Replace("localhost", HostComputer.BrowsePath));
            }

            // Add any other servers that we happen to know about
            cb_vendor.Items.Add("Enercon Scada Xml DA Server");

            CenterToParent();
        }

        /// <summary>
        /// An empty URL just returns and leaves the dialog open, while an empty vendor is accepted.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Validate the Endpoint URL
            if (string.IsNullOrEmpty(cmb_url.Text))
            {
                return;
            }

            ServerInfo = GetServerInfo();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Both ProgID and the "URL" entry of NewOptions carry the URL text, and the vendor is
        /// taken as typed, so it can be empty.
        /// </summary>
        private CommonInterfaces.Utilities.ServerInfo GetServerInfo()
        {
            var si = new CommonInterfaces.Utilities.ServerInfo()
            {
                ProgID = cmb_url.Text,
                NewOptions = new Dictionary<string, string>()
            };
            si.NewOptions["URL"] = cmb_url.Text;
            si.Type = CommonInterfaces.Utilities.ServerType.DAXML;
            si.Vendor = cb_vendor.Text;
            return si;
        }

        /// <summary>
        /// A URL with no known vendor clears the vendor box, so a vendor found for an earlier
        /// choice does not carry over.
        /// </summary>
        private void cmb_url_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CommonInterfaces.OpcDaXmlVendors.FindVendor(cmb_url.SelectedItem.ToString(), out string value))
            {
                cb_vendor.Text = value;
            }
            else
            {
                cb_vendor.Text = "";
            }
        }

        /// <summary>
        /// Checks run in order: an empty URL, then a URL that is not absolute, each with a message.
        /// Then the port probe runs, and its result code picks the message that is shown.
        /// </summary>
        private void btn_checkPort_Click(object sender, EventArgs e)
        {
            CustomProgressBar progressBar;
            if (string.IsNullOrEmpty(URL))
            {
                CustomMessageBox.CustomShowDialog("No Url endpoint was entered for testing.");
                return;
            }

            // An absolute URI needs a scheme, so a bare host name is rejected here and the new Uri
            // below cannot throw on a malformed string.
            if (!Uri.IsWellFormedUriString(URL, UriKind.Absolute))
            {
                CustomMessageBox.CustomShowDialog("Given endpoint " + URL + " is not valid.");
                return;
            }

            Uri uri = new Uri(URL);
            var TargetComputer = uri.Host;
            // When the URL names no port, Uri.Port gives the scheme's default, for example 80 for
            // http.
            var testPort = uri.Port;
            Debugging.LogTrace.WriteInfo("UA port ping test - pinging port " + testPort + " on " + TargetComputer);
            progressBar = new CustomProgressBar("Port Connection Test");
            progressBar.StopVisible(false);
            progressBar.CancelVisible(false);
            progressBar.SetLabel(string.Format("Connecting to port {0} on {1} ...", testPort, TargetComputer));
            progressBar.SetStyle(ProgressBarStyle.Marquee);
            progressBar.SetLocation(this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2);
            progressBar.BringToFront();
            // The progress bar is shown and painted on this thread before CheckPort below runs
            // synchronously on it.
            var thread = new System.Action(() =>
            {
                // The action is called directly on the UI thread, so it shows and repaints the bar
                // once before the blocking probe, unless the bar is already visible or disposed.
                if (progressBar.IsDisposed) return;

                if (!progressBar.Visible)
                {
                    progressBar.Show();
                    progressBar.BringToFront();
                    progressBar.Refresh();
                }
            });
            thread();
            // This call blocks the UI thread until EComputer.CheckPort returns or throws.
            int retVal = CheckPort(TargetComputer, testPort);
            // The result codes are 0 for a listening port, 1 for a refused connection, and
            // anything else for no answer.
            if (retVal == 0)
            {
                progressBar?.Close();
                Debugging.LogTrace.WriteInfo("Success! OPC Expert was able to reach port " + testPort + " on computer " + TargetComputer);
                CustomMessageBox.CustomShowDialog("Target port " + testPort + " on " + TargetComputer + " is listening");
            }
            else if (retVal == 1)
            {
                progressBar?.Close();
                Debugging.LogTrace.WriteInfo("UA port ping test - OPC Expert reached " + TargetComputer + " but port " + testPort + " was activlly refused");
                // The host name is compared with the local machine name ignoring case, so a local
                // target gets a shorter message.
                if (TargetComputer.ToLower() == SystemInformation.ComputerName.ToLower())
                    CustomMessageBox.CustomShowDialog("There are no local UA servers on target port " + testPort);
                else
                    CustomMessageBox.CustomShowDialog("Target port " + testPort + " on " + TargetComputer + " is activlly refusing the connection");
            }
            else
            {
                Debugging.LogTrace.WriteInfo("UA port ping test - OPC Expert reached " + TargetComputer + " but port " + testPort + " failed to respond");
                if (TargetComputer.ToLower() == SystemInformation.ComputerName.ToLower())
                {
                    progressBar?.Close();
                    CustomMessageBox.CustomShowDialog("There are no local UA servers on target port " + testPort);
                }
                else
                {
                    try
                    {
                        progressBar.SetLabel(string.Format("Failed to connect to port {0}, diagnosing problem...", testPort));
                        var StatusMessage = "";
                        // A null reply fails the Success test through the null-conditional, so it
                        // counts as unreachable, the same as a failed ping.
                        var pingReply1 = EComputer.Ping(TargetComputer, ref StatusMessage);
                        progressBar?.Close();

                        if (pingReply1?.Status == System.Net.NetworkInformation.IPStatus.Success)
                        {
                            CustomMessageBox.CustomShowDialog(
                                string.Format("OPC Expert was able to reach computer {0} on port {1}, but no application is listening on said port.  ", TargetComputer, testPort) +
                                "Ensure the target application is running.");
                        }
                        else
                        {
                            CustomMessageBox.CustomShowDialog(
                                string.Format("OPC Expert could not reach computer {0}  on port {1} for any of the following reasons:", TargetComputer, testPort) +
                                "\r\n- A firewall is blocking communication" +
                                "\r\n- The computer name (or IP address) is incorrect");
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception from the label update or the ping ends in the same
                        // unreachable message, after the bar is closed.
                        progressBar?.Close();
                        CustomMessageBox.CustomShowDialog(
                            string.Format("OPC Expert could not reach computer {0}  on port {1} for any of the following reasons:", TargetComputer, testPort) +
                                "\r\n- A firewall is blocking communication" +
                                "\r\n- The computer name (or IP address) is incorrect");
                    }
                }
            }
        }

        /// <summary>
        /// Maps the probe to a code. It gives 0 when canConnect is set, otherwise EComputer's
        /// MonitorPortResult. A SocketException with Winsock error 10061 (connection refused) gives
        /// 1, and any other exception gives 2.
        /// </summary>
        private int CheckPort(string targetComputer, int testPort)
        {
            var checkComp = new EComputer((Resource)null, targetComputer);
            bool canConnect = false;
            int retVal = 0;
            try
            {
                string resultMsg = "";
                // 10000 is passed as the timeout argument, and resultMsg is filled but not read
                // afterwards.
                checkComp.CheckPort(testPort, 10000, ref resultMsg, out canConnect);  //connect to port on target computer to test if others can use port
                if (canConnect) retVal = 0;
                else retVal = checkComp.MonitorPortResult;
            }
            catch (Exception ex)
            {
                if (ex is SocketException)
                {
                    if (((SocketException)ex).ErrorCode == 10061)
                        retVal = 1;
                    else retVal = 2;
                }
                else retVal = 2;
            }
            return retVal;
        }

        /// <summary>
        /// Disposes the components container when there is one before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this sets btn_ok as AcceptButton and btn_cancel as CancelButton with
        /// DialogResult.Cancel, so Enter runs the OK check and Escape closes as Cancel. The form
        /// icon is loaded from the embedded resources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddOpcDaXmlServer));
            this.btn_cancel = new Button();
            this.btn_ok = new Button();
            this.groupBox1 = new GroupBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.cb_vendor = new ComboBox();
            this.cmb_url = new ComboBox();
            this.btn_checkPort = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            this.btn_cancel.DialogResult = DialogResult.Cancel;
            this.btn_cancel.Location = new System.Drawing.Point(345, 106);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_cancel.TabIndex = 2;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new EventHandler(this.btn_cancel_Click);

            this.btn_ok.Location = new System.Drawing.Point(264, 106);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(75, 23);
            this.btn_ok.TabIndex = 1;
            this.btn_ok.Text = "&OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new EventHandler(this.btn_ok_Click);

            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cb_vendor);
            this.groupBox1.Controls.Add(this.cmb_url);
            this.groupBox1.Location = new System.Drawing.Point(12, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(408, 87);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Add Server:";

            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "&Vendor:";

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&URL:";

            this.cb_vendor.FormattingEnabled = true;
            this.cb_vendor.Location = new System.Drawing.Point(56, 48);
            this.cb_vendor.Name = "cb_vendor";
            this.cb_vendor.Size = new System.Drawing.Size(346, 21);
            this.cb_vendor.TabIndex = 3;

            this.cmb_url.FormattingEnabled = true;
            this.cmb_url.Location = new System.Drawing.Point(56, 21);
            this.cmb_url.Name = "cmb_url";
            this.cmb_url.Size = new System.Drawing.Size(346, 21);
            this.cmb_url.TabIndex = 1;
            this.cmb_url.SelectedIndexChanged += new EventHandler(this.cmb_url_SelectedIndexChanged);

            this.btn_checkPort.Location = new System.Drawing.Point(183, 106);
            this.btn_checkPort.Name = "btn_checkPort";
            this.btn_checkPort.Size = new System.Drawing.Size(75, 23);
            this.btn_checkPort.TabIndex = 3;
            this.btn_checkPort.Text = "Check &Port";
            this.btn_checkPort.UseVisualStyleBackColor = true;
            this.btn_checkPort.Click += new EventHandler(this.btn_checkPort_Click);

            this.AcceptButton = this.btn_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new System.Drawing.Size(432, 141);
            this.Controls.Add(this.btn_checkPort);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddOpcDaXmlServer";
            this.Text = "Add OPC XML DA Server";
            this.Load += new EventHandler(this.AddOpcDaXmlServer_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
