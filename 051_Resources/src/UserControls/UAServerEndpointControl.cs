using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Opc.Ua;

namespace Resources.UserControls
{
    /// <summary>
    /// Edits the endpoints of a UA server's configuration: its base addresses (one a line), the
    /// security policy and mode pairs it offers, and the user token types it accepts.
    /// </summary>
    public class UAServerEndpointControl : UserControl
    {
        private readonly TextBox tb_BaseAddresses = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, WordWrap = false };
        private readonly CheckedListBox clb_SecurityPolicies = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly CheckedListBox clb_UserTokens = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly List<ServerSecurityPolicy> m_policies = new List<ServerSecurityPolicy>();

        public UAServerEndpointControl(ServerConfiguration configuration)
        {
            configuration = configuration ?? new ServerConfiguration();
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 6 };
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 30));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 45));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 25));
            layout.Controls.Add(new Label { Text = "Base addresses (one a line):", AutoSize = true }, 0, 0);
            layout.Controls.Add(tb_BaseAddresses, 0, 1);
            layout.Controls.Add(new Label { Text = "Security policies:", AutoSize = true }, 0, 2);
            layout.Controls.Add(clb_SecurityPolicies, 0, 3);
            layout.Controls.Add(new Label { Text = "User tokens:", AutoSize = true }, 0, 4);
            layout.Controls.Add(clb_UserTokens, 0, 5);
            Controls.Add(layout);

            tb_BaseAddresses.Lines = configuration.BaseAddresses.ToArray();

            // every known policy with each mode it can have, plus the configured ones
            m_policies.Add(new ServerSecurityPolicy { SecurityPolicyUri = SecurityPolicies.None, SecurityMode = MessageSecurityMode.None });
            foreach (string name in SecurityPolicies.GetDisplayNames().Where(n => n != "None"))
                foreach (var mode in new[] { MessageSecurityMode.Sign, MessageSecurityMode.SignAndEncrypt })
                    m_policies.Add(new ServerSecurityPolicy { SecurityPolicyUri = SecurityPolicies.GetUri(name), SecurityMode = mode });
            foreach (var policy in configuration.SecurityPolicies.Where(p => !m_policies.Any(k => SamePolicy(k, p))))
                m_policies.Add(policy);
            foreach (var policy in m_policies)
                clb_SecurityPolicies.Items.Add((SecurityPolicies.GetDisplayName(policy.SecurityPolicyUri) ?? policy.SecurityPolicyUri) + " - " + policy.SecurityMode,
                    configuration.SecurityPolicies.Any(p => SamePolicy(p, policy)));

            foreach (UserTokenType type in Enum.GetValues(typeof(UserTokenType)))
                clb_UserTokens.Items.Add(type, configuration.UserTokenPolicies.Any(p => p.TokenType == type));
        }

        private static bool SamePolicy(ServerSecurityPolicy a, ServerSecurityPolicy b)
        {
            return a.SecurityPolicyUri == b.SecurityPolicyUri && a.SecurityMode == b.SecurityMode;
        }

        public StringCollection GetBaseAddresses()
        {
            var addresses = new StringCollection();
            addresses.AddRange(tb_BaseAddresses.Lines.Select(l => l.Trim()).Where(l => l.Length > 0));
            return addresses;
        }

        /// <summary>The checked pairs; security level 0 for None, higher for encryption than for signing.</summary>
        public ServerSecurityPolicyCollection GetServerSecurityPolicies()
        {
            var policies = new ServerSecurityPolicyCollection();
            foreach (int index in clb_SecurityPolicies.CheckedIndices)
            {
                var policy = m_policies[index];
                policies.Add(new ServerSecurityPolicy
                {
                    SecurityPolicyUri = policy.SecurityPolicyUri,
                    SecurityMode = policy.SecurityMode,
                    SecurityLevel = (byte)(policy.SecurityMode == MessageSecurityMode.SignAndEncrypt ? 2 : policy.SecurityMode == MessageSecurityMode.Sign ? 1 : 0),
                });
            }
            return policies;
        }

        public UserTokenPolicyCollection GetUserTokenPolicies()
        {
            var tokens = new UserTokenPolicyCollection();
            foreach (UserTokenType type in clb_UserTokens.CheckedItems)
                tokens.Add(new UserTokenPolicy { TokenType = type, PolicyId = type.ToString() });
            return tokens;
        }
    }
}
