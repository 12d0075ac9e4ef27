using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Opc.Ua;

namespace Resources.Modals
{
    /// <summary>
    /// Lets the user pick the endpoint (URL, security mode and policy) that a UA server is connected
    /// through, and the user identity for it. OK makes the choice the server's default endpoint.
    /// </summary>
    public class UAConnection : Form
    {
        private readonly UAServer m_server;
        private readonly List<EndpointDescription> m_endpoints;
        private ListBox lb_Endpoints;
        private CheckBox cb_UserIdentity;

        public UAConnection(UAServer server, List<EndpointDescription> endpoints)
        {
            m_server = server;
            m_endpoints = endpoints ?? new List<EndpointDescription>();
            InitializeComponent();
            foreach (EndpointDescription endpoint in m_endpoints)
            {
                lb_Endpoints.Items.Add(endpoint.EndpointUrl + "  [" + endpoint.SecurityMode + ", " + SecurityPolicies.GetDisplayName(endpoint.SecurityPolicyUri) + "]");
            }
            string current = server.DefaultEndpoint?.ToString();
            int index = m_endpoints.FindIndex(e => new ConfiguredEndpoint(null, e).ToString() == current);
            lb_Endpoints.SelectedIndex = index >= 0 ? index : (m_endpoints.Count > 0 ? 0 : -1);
        }

        private void InitializeComponent()
        {
            Text = "Connection Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(520, 260);

            var lbl_Endpoints = new Label { Text = "Endpoints of " + m_server.UserFriendlyName + ":", Location = new Point(12, 9), AutoSize = true };
            lb_Endpoints = new ListBox { Location = new Point(12, 30), Size = new Size(496, 160) };
            cb_UserIdentity = new CheckBox { Text = "Log on with a user name and password", Location = new Point(12, 198), AutoSize = true };
            var btn_OK = new Button { Text = "OK", Location = new Point(352, 225) };
            var btn_Cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(433, 225) };
            btn_OK.Click += btn_OK_Click;

            Controls.AddRange(new Control[] { lbl_Endpoints, lb_Endpoints, cb_UserIdentity, btn_OK, btn_Cancel });
            AcceptButton = btn_OK;
            CancelButton = btn_Cancel;
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            if (lb_Endpoints.SelectedIndex < 0)
                return;
            m_server.DefaultEndpoint = new ConfiguredEndpoint(null, m_endpoints[lb_Endpoints.SelectedIndex]);
            // The identity dialog's Cancel keeps this dialog open.
            if (cb_UserIdentity.Checked && !m_server.PromptForUserIdentity())
                return;
            DialogResult = DialogResult.OK;
        }
    }
}
