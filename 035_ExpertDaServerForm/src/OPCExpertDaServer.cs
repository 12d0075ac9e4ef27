using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComServer;
using Debugging;

namespace Expert_Da_Server_Form
{
    /// <summary>
    /// The mimic form: the interactive host of the classic server. While it is open the class factory is registered
    /// for the class id in args[0] (as the service does in OnStart), and its registration is revoked when it closes.
    /// The form shows the class id, the arguments and the outcome of the registration.
    /// </summary>
    public class OPCExpertDaServer : Form
    {
        private readonly string[] m_args;
        private MyClassFactory m_factory;
        private int m_cookie;
        private bool m_registered;
        private readonly Label m_status = new Label();
        private readonly ListBox m_log = new ListBox();

        public OPCExpertDaServer(string[] args)
        {
            m_args = args;
            Text = "OPC Expert Classic Server";
            ClientSize = new Size(520, 260);
            m_status.Dock = DockStyle.Top;
            m_status.Height = 40;
            m_status.TextAlign = ContentAlignment.MiddleLeft;
            m_log.Dock = DockStyle.Fill;
            m_log.IntegralHeight = false;
            Controls.Add(m_log);
            Controls.Add(m_status);
            Load += OnLoadForm;
            FormClosed += OnFormClosed;
        }

        /// <summary>True while the class factory is registered with COM.</summary>
        public bool Registered => m_registered;

        /// <summary>The text the form shows about the registration.</summary>
        public string StatusText => m_status.Text;

        private void Write(string text)
        {
            m_log.Items.Add(DateTime.Now.ToString("HH:mm:ss") + "  " + text);
            LogTrace.WriteInfo(text);
        }

        private void OnLoadForm(object sender, EventArgs e)
        {
            Guid clsid = new Guid(m_args[0]);
            Write("Class id: " + clsid.ToString("B"));
            foreach (string arg in m_args.Skip(1))
                Write("Argument: " + arg);
            try
            {
                m_factory = new MyClassFactory(m_args);
                uint hr = Program.CoRegisterClassObject(ref clsid, m_factory, 4 /*CLSCTX_LOCAL_SERVER*/, 1 /*MULTIPLEUSE*/, out m_cookie);
                m_registered = hr == 0;
                m_status.Text = m_registered
                    ? "The classic server is registered and waiting for clients."
                    : "Registering the classic server failed: 0x" + hr.ToString("X8");
            }
            catch (Exception ex)
            {
                m_status.Text = "Registering the classic server failed: " + ex.Message;
                LogTrace.WriteError("An exception occurred registering the COM object: " + ex.ToString());
            }
            Write(m_status.Text);
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_registered)
                Program.CoRevokeClassObject(m_cookie);
            m_registered = false;
            m_factory?.Dispose();
        }
    }
}
