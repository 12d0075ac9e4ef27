using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Access_Control_Manager;
using Opc.Ua;

namespace OPCExpert.Modals
{
	/// <summary>
	/// Limits an access control entry to some endpoints of the server: the security policies,
	/// message security modes and transport profiles it may connect with ("*" for any). The
	/// choices come from the server's endpoints and its configured security policies; the entry's
	/// current limits are ticked. After OK the three properties hold the comma separated names
	/// the access control manager matches (policy as the URI's fragment, mode as its name,
	/// transport as the profile URI's last segment).
	/// </summary>
	public class UserAccessControlEndpointDialog : Form
	{
		public string SecurityPolicies { get { return Join(clb_Policies); } }
		public string MessageSecurityModes { get { return Join(clb_Modes); } }
		public string TrasnportProfiles { get { return Join(clb_Transports); } }

		/// <summary>The server's configuration; its security policies are offered too.</summary>
		public ServerConfiguration ServerConfiguration
		{
			get { return m_configuration; }
			set
			{
				m_configuration = value;
				foreach (var policy in value?.SecurityPolicies ?? new ServerSecurityPolicyCollection())
				{
					AddChoice(clb_Policies, PolicyName(policy.SecurityPolicyUri), m_entry?.SecurityPolicy);
					AddChoice(clb_Modes, policy.SecurityMode.ToString(), m_entry?.MessageSecurityMode);
				}
			}
		}

		private ServerConfiguration m_configuration;
		private readonly AccessControlEntry m_entry;
		private readonly CheckedListBox clb_Policies, clb_Modes, clb_Transports;

		public UserAccessControlEndpointDialog(List<EndpointDescription> endpoints, EndpointDescription userEndpoint, AccessControlEntry entry)
		{
			m_entry = entry;
			Text = "Endpoint Access";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(600, 270);
			Icon = OPCExpert.Properties.Resources.OpcExpert;

			CheckedListBox Column(string title, int x)
			{
				Controls.Add(new Label { Text = title, Location = new Point(x, 10), AutoSize = true });
				var clb = new CheckedListBox { Location = new Point(x, 30), Size = new Size(184, 190), CheckOnClick = true };
				clb.Items.Add("*", IsChosen("*", null));
				Controls.Add(clb);
				return clb;
			}
			clb_Policies = Column("Security policies:", 12);
			clb_Modes = Column("Message security modes:", 208);
			clb_Transports = Column("Transport profiles:", 404);
			clb_Policies.SetItemChecked(0, IsChosen("*", entry?.SecurityPolicy));
			clb_Modes.SetItemChecked(0, IsChosen("*", entry?.MessageSecurityMode));
			clb_Transports.SetItemChecked(0, IsChosen("*", entry?.TransportProfile));

			var all = new List<EndpointDescription>(endpoints ?? new List<EndpointDescription>());
			if (userEndpoint != null)
				all.Add(userEndpoint);
			foreach (var endpoint in all)
			{
				AddChoice(clb_Policies, PolicyName(endpoint.SecurityPolicyUri), entry?.SecurityPolicy);
				AddChoice(clb_Modes, endpoint.SecurityMode.ToString(), entry?.MessageSecurityMode);
				AddChoice(clb_Transports, endpoint.TransportProfileUri?.Split('/').LastOrDefault(), entry?.TransportProfile);
			}

			var btn_Ok = new Button { Text = "OK", Location = new Point(432, 235), Size = new Size(75, 25), DialogResult = DialogResult.OK };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(513, 235), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			Controls.Add(btn_Ok);
			Controls.Add(btn_Cancel);
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
		}

		private static string PolicyName(string uri)
		{
			if (String.IsNullOrEmpty(uri))
				return null;
			int hash = uri.LastIndexOf('#');
			return hash >= 0 ? uri.Substring(hash + 1) : uri;
		}

		private static bool IsChosen(string name, string current)
		{
			return !String.IsNullOrEmpty(current) && current.Split(',').Any(p => p.Trim() == name);
		}

		private static void AddChoice(CheckedListBox clb, string name, string current)
		{
			if (String.IsNullOrEmpty(name) || clb.Items.Contains(name))
				return;
			clb.Items.Add(name, IsChosen(name, current));
		}

		/// <summary>"*" when any is ticked (or nothing is), else the ticked names.</summary>
		private static string Join(CheckedListBox clb)
		{
			var chosen = clb.CheckedItems.Cast<string>().ToList();
			return chosen.Count == 0 || chosen.Contains("*") ? "*" : String.Join(",", chosen);
		}
	}
}
