using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Reflection;
using CommonInterfaces;
using Resources.InterProcess;

namespace Expert_Server_Configuration
{
    public partial class ServerConfiguration : Form, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ExpertServerOptionsConfiguration ServerOptionsConfigFile = null;

        private NamedPipeClientStream Server = null;
        private StreamString ServerPipe;
        /// <summary>
        /// Set when OK is pressed and read by the worker just before it disconnects.
        /// </summary>
        private bool brestartrequired = false;
        /// <summary>
        /// Set when OK is pressed while the worker is busy, so the disconnect run starts once it finishes.
        /// </summary>
        private bool bdisconnectpending = false;

        private BackgroundWorker Worker = new BackgroundWorker();
        /// <summary>
        /// Passing this struct to RunWorkerAsync boxes a copy, so later edits here do not affect a
        /// running test.
        /// </summary>
        private ConnectionTest TestSettings;

        // Public Structures
        public struct ConnectionTest
        {
            public string host;
            public int port;
        }

        // Get the current directory
        private static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        // Initilaize form and create threads
        public ServerConfiguration(ExpertServerOptionsConfiguration options)
        {
            InitializeComponent();

            // Remove unneeded TabPages
            tb_Control.TabPages.Remove(tab_Connection);
            // Only the General tab is shown. Controls on the removed tabs still exist but are
            // never read or saved.
            tb_Control.TabPages.Remove(tab_Identity);

            ServerOptionsConfigFile = options;

            // Create a background worker
            Worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            Worker.DoWork += worker_DoWork;
            Worker.WorkerReportsProgress = true;
            Worker.ProgressChanged += worker_ProgressChanged;
            Worker.WorkerSupportsCancellation = true;

            // Load current server configuration data into UI
            LoadSettings(options);            
        }

        // When application starts
        private void MainForm_Shown(object sender, EventArgs e)
        {
            ConnectToServer();
        }

        // Attempt to connect to the Expert Data Server
        private void ConnectToServer()
        {
            Text = "Attempting to connect to the Expert COM Server...";

            // Create named pipe.
            while (Server == null)
            {
                try
                {
                    // Constructing the client on the local machine (".") does not connect it. The
                    // worker connects later, so this loop only retries construction failures.
                    Server = new NamedPipeClientStream(
                    ".",
                    "Config",
                    PipeDirection.InOut);
                }
                catch (Exception e)
                {
                    tb_ServerInfo.Text = "An error occured attempting to connect to the COM server:\n" + e.ToString();
                    Text = "Not connected to COM server, retrying...";
                    Thread.Sleep(1000);
                }
            }

            // Start background process that will connect and test the connection with the Data Server for Expert
            Worker.RunWorkerAsync(Server);
        }

        // Background thread
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // One worker serves two jobs, chosen by argument type. A ConnectionTest runs a test.
            // The pipe stream connects it when disconnected, or disconnects it when connected.
            if (e.Argument is ConnectionTest)
            {
                ConnectionTest test = (ConnectionTest)e.Argument;

                // Send to the server that we are going to test the connection
                ServerPipe.WriteString("TestConnection");

                // Send over the host and port that we are trying to access
                ServerPipe.WriteString(test.host);
                ServerPipe.WriteString(test.port.ToString());

                // Read from the named pipe all the information that the server provides
                string response = "";
                int i = 1;

                // Loop and read server response
                try
                {
                    // Each line the server sends until "Completed" is shown as progress. The
                    // counter is passed as the percentage but is not used when the text is
                    // displayed.
                    while ((response = ServerPipe.ReadString()) != "Completed")
                    {
                        (sender as BackgroundWorker).ReportProgress(i, response);
                        i += 1;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            else if (e.Argument is NamedPipeClientStream)
            {
                if (Server.IsConnected)
                {
                    // The restart request must be written before Disconnect disposes the pipe,
                    // because nothing can be sent afterwards.
                    if (brestartrequired) ServerPipe.WriteString("Restart");

                    Disconnect();
                }
                else
                {
                    // Try to connect to the named pipe.
                    while(!Server.IsConnected)
                    {
                        try
                        {
                            // Waits up to 500 ms per attempt, then sleeps 5 s after a failed
                            // attempt. The loop has no exit other than a successful connect.
                            Server.Connect(500);
                        }
                        catch (Exception) { 
                            Thread.Sleep(5000);
                        } 
                        
                        Thread.Sleep(100);
                    }
                }

                // The pipe is returned only for connect or disconnect runs. A test run leaves
                // Result null, which sends completion to the branch that re-enables Test.
                e.Result = Server;
            }
        }

        // Append the server status messages to the UI
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The first message has no leading newline, and later ones are appended on new lines.
            tb_ServerInfo.Text += tb_ServerInfo.Text == "" ? e.UserState as string : Environment.NewLine + e.UserState;
            tb_ServerInfo.SelectionStart = tb_ServerInfo.Text.Length;
            tb_ServerInfo.ScrollToCaret();
        }

        // Thread finished so update the UI to reflect that
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && e.Result is NamedPipeClientStream)
            {
                NamedPipeClientStream temp = e.Result as NamedPipeClientStream;

                btn_Test.Enabled = temp.IsConnected;

                if (temp.IsConnected)
                {
                    // The reader/writer wrapper is created only after a connection succeeds. Test
                    // runs write through it, so Test stays disabled until this point.
                    ServerPipe = new StreamString(temp);
                    Text = "Connected to COM server";

                    // Check the server
                    btn_Test_Click(null, null);
                }
                else
                {
                    Text = "Not connected to COM server";
                }
            }
            else
            {
                btn_Test.Enabled = true;
            }

            if (bdisconnectpending && !Worker.IsBusy)
            {
                bdisconnectpending = false;
                Worker.RunWorkerAsync(Server);
            }
        }

        private bool CheckArguments()
        {
            if (tb_hostname.Text == "")
            {
                MessageBox.Show("Hostname cannot be empty.");
                tb_hostname.Focus();
                return false;
            }
            // The mask allows up to five digits, so values from 65536 to 99999 get past the mask
            // and are rejected here.
            int port;
            if (!int.TryParse(mtb_PortNumber.Text, out port) || port < 0 || port > 65535)
            {
                MessageBox.Show("Port number is out of range.");
                mtb_PortNumber.Focus();
                return false;
            }
            return true;
        }

        private bool CheckForRestart()
        {
            // Check host
            if (tb_hostname.Text != ServerOptionsConfigFile.HostName)
                return true;

            // Check port
            if (mtb_PortNumber.Text != ServerOptionsConfigFile.Port.ToString())
                return true;
            
            return false;
        }

        // Disconnect from the server
        private void Disconnect()
        {
            if (!Server.IsConnected)
                return;

            // Dispose of the named pipe server stream
            Server.Dispose();

            // Wait for it to inform us it shut down
            while (Server.IsConnected)
            {
                Thread.Sleep(500);
            }
        }

        // UI OK button was pressed
        private void btn_OK_Click(object sender, EventArgs e)
        {
            if (!CheckArguments())
            {
                // The OK button's DialogResult would otherwise close the dialog with invalid
                // input.
                DialogResult = DialogResult.None;
            }
            else
            {
                // Must run before SaveSettings, because saving overwrites the stored host and port
                // that this compares against.
                brestartrequired = CheckForRestart();

                // Save all settings to the server XML file
                SaveSettings();

                if (Worker.IsBusy)
                {
                    Worker.CancelAsync();
                    bdisconnectpending = true;
                }
                else
                {
                    // Rerunning the worker with the connected pipe sends Restart if needed and
                    // then disconnects.
                    Worker.RunWorkerAsync(Server);
                }
            }
        }

        private void btn_startstop_Click(object sender, EventArgs e)
        {

        }

        // UI cancel button was pressed.  No changes to configuration file
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            if (Worker.IsBusy)
            {
                Worker.CancelAsync();
            }
            else
            {
                Worker.RunWorkerAsync(Server);
            }
        }

        // Test the server to see if it is running
        private void btn_Test_Click(object sender, EventArgs e)
        {
            if (!CheckArguments())
                return;

            // Disable Test button until test is completed
            btn_Test.Enabled = false;

            // Set the host and port we are going to test
            TestSettings.host = tb_hostname.Text;
            // Parsed only after CheckArguments has accepted the port.
            TestSettings.port = int.Parse(mtb_PortNumber.Text);

            // Reset the Text Box
            tb_ServerInfo.Text = "";

            // Run the testing thread
            try
            {
                Worker.RunWorkerAsync(TestSettings);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred communicating with the Expert COM Server:\n" + ex.ToString());
                btn_Test.Enabled = true;
            }
        }

        #region Compute Server Bits

        /// <summary>
        /// Copies the General tab into the shared options object, then raises PropertyChanged with
        /// "WriteConfiguration" so the owner writes the file. Throws ArgumentNullException when
        /// there is no subscriber.
        /// </summary>
        private void SaveSettings()
        {
            // Check to ensure that variable has been intialized
            if (ServerOptionsConfigFile == null)
                MessageBox.Show("There is no configuration file loaded");
            else
            {
                // Delete the cache file if we are connecting to a new host
                if (tb_hostname.Text != ServerOptionsConfigFile.HostName)
                {
                    // The host is compared before HostName is overwritten below, so the cache is
                    // deleted only when the host changes.
                    if (File.Exists(AssemblyDirectory + @"//OPC Classic Server\OPC Expert Cache.xml"))
                        File.Delete(AssemblyDirectory + @"//OPC Classic Server\OPC Expert Cache.xml");                  
                }

                //-------------------------------
                //General tab
                //-------------------------------
                // Hostname and port we are connecting to
                ServerOptionsConfigFile.HostName = tb_hostname.Text;
                ServerOptionsConfigFile.Port = int.Parse(mtb_PortNumber.Text);
                // Timeout before trying to reconnect to remote computer
                ServerOptionsConfigFile.ReconnectSeconds = (int)nud_ReconnectTime.Value;

                // Call the event Property Changed that will cause the Configuartion file to be re written to disk
                if (PropertyChanged != null)
                    PropertyChanged(null, new PropertyChangedEventArgs("WriteConfiguration"));
                else
                    throw new ArgumentNullException("PropertyChanged");
            }
        }

        private void LoadSettings(ExpertServerOptionsConfiguration options)
        {
            // Check to ensure that variable has been intialized
            if (ServerOptionsConfigFile == null)
                MessageBox.Show("Could not find configuration file");

            //-------------------------------
            //General tab
            //-------------------------------
            // Set the hostname
            tb_hostname.Text = ServerOptionsConfigFile.HostName;

            // Set the port (must be done in this order since limits are adjusted based on setting hostname)
            mtb_PortNumber.Text = ServerOptionsConfigFile.Port.ToString();

            // Timeout before trying to reconnect to remote computer
            nud_ReconnectTime.Value = ServerOptionsConfigFile.ReconnectSeconds;
        }
        #endregion

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {   
                // Make sure to close the thread that has a connection to the server COM object
                if (Server.IsConnected || Worker.IsBusy)
                {
                    if (Worker.IsBusy)
                        Worker.CancelAsync();
                    else
                        Worker.RunWorkerAsync(Server);
                }
            }
            catch (Exception E)
            {
                Console.WriteLine("An error occurred when closing the connection: " + E.ToString());
            }

        }

        private void btn_DefaultPort_Click(object sender, EventArgs e)
        {
            // Matches the port the designer puts in the box initially.
            mtb_PortNumber.Text = "60080";
        }
    }
}
