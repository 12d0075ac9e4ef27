using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using JsonUtilities;
using static SparkplugBDataExchange.SparkplugBInterfaces;

namespace SparkplugBServer
{
    /// <summary>
    /// Main window of the SparkplugB server process. It hosts SparkplugBService on net.tcp://localhost:{port} for the
    /// main process, lists the calls it serves, and closes when the process that started it has exited.
    /// Arguments: newline-separated "processid:{pid}", "port:{port}" and "runaswriter:" lines, or the bare process id.
    /// </summary>
    public partial class SparkplugBServer : Form
    {
        public int ProcessID { get; private set; }
        public int Port { get; private set; } = 57808;
        public bool RunAsWriter { get; private set; }
        public string Address => "net.tcp://localhost:" + Port;

        private ServiceHost host;
        private readonly SparkplugBService service = new SparkplugBService();

        public SparkplugBServer(string[] args)
        {
            InitializeComponent();
            Icon = Properties.Resources.OPC_Expert_MQTT;
            ParseArguments(args);
            StartService();
        }

        private void ParseArguments(string[] args)
        {
            // The launcher passes one string of lines; a shell may also split it at the line breaks.
            foreach (string token in string.Join("\n", args ?? new string[0]).Split(new[] { '\n', '\r', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = token.Split(new[] { ':' }, 2);
                string key = pair[0].Trim().ToLower();
                string value = pair.Length > 1 ? pair[1].Trim() : null;
                if (pair.Length == 1 && int.TryParse(key, out int pid)) ProcessID = pid;
                else if (key == "processid" && int.TryParse(value, out pid)) ProcessID = pid;
                else if (key == "port" && int.TryParse(value, out int port)) Port = port;
                else if (key == "runaswriter") RunAsWriter = true;
            }
        }

        private void StartService()
        {
            service.Called += line => Log(line);
            if (RunAsWriter)
                service.Archiver = new JsonArchiver("SparkplugB Server Archive");

            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;

            host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(ICommandUpdate), binding, Address);
            host.Open();

            lbl_status.Text = string.Format("Listening on {0}{1}{2}", Address,
                ProcessID > 0 ? " for process " + ProcessID : "",
                RunAsWriter ? ", archive " + service.Archiver.ArchiveFilePath : "");
            Log("Service started on " + Address);
            timer_parent.Enabled = ProcessID > 0;
        }

        private void Log(string line)
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(Log), line);
                return;
            }
            lb_log.Items.Add(DateTime.Now.ToString("HH:mm:ss.fff") + "  " + line);
            // Only the latest calls are kept.
            while (lb_log.Items.Count > 500) lb_log.Items.RemoveAt(0);
            lb_log.TopIndex = lb_log.Items.Count - 1;
        }

        /// <summary>The server only serves the process that started it.</summary>
        private void timer_parent_Tick(object sender, EventArgs e)
        {
            bool running;
            try
            {
                running = !Process.GetProcessById(ProcessID).HasExited;
            }
            catch (ArgumentException)
            {
                running = false;
            }
            if (!running)
            {
                timer_parent.Enabled = false;
                Close();
            }
        }

        private void SparkplugBServer_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                host?.Close(TimeSpan.FromSeconds(2));
            }
            catch (Exception)
            {
                host?.Abort();
            }
        }
    }
}
