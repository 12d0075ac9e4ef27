using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Resources;

namespace OPCExpert
{
	/// <summary>
	/// Bridging an alarm and event source to an item: the operator picks which event attributes
	/// make up the value written to the destination (one attribute is written as it is, several
	/// are joined with the separator). OK stores the choice in the source's ValueConversion.
	/// </summary>
	public class AandEBridgeModal : Form
	{
		private readonly AESource m_source;
		private readonly CheckedListBox clb_Attributes;
		private readonly TextBox tb_Separator;

		public AandEBridgeModal(AESource source)
		{
			m_source = source;
			Text = "Bridge Alarms && Events - " + source?.UserFriendlyName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(320, 260);
			Icon = Properties.Resources.OpcExpert;

			var lb = new Label { Text = "Event attributes written to the destination:", Location = new Point(12, 10), AutoSize = true };
			clb_Attributes = new CheckedListBox { Location = new Point(12, 30), Size = new Size(296, 130), CheckOnClick = true };
			var current = source?.ValueConversion.Attributes ?? new List<string>();
			foreach (string name in Enum.GetNames(typeof(StandardAttributes)))
				clb_Attributes.Items.Add(name, current.Contains(name) || (current.Count == 0 && name == StandardAttributes.Message.ToString()));
			var lb_Sep = new Label { Text = "Separator:", Location = new Point(12, 173), AutoSize = true };
			char sep = source == null || source.ValueConversion.Separator == '\0' ? ',' : source.ValueConversion.Separator;
			tb_Separator = new TextBox { Location = new Point(90, 170), Width = 30, MaxLength = 1, Text = sep.ToString() };

			var btn_Ok = new Button { Text = "OK", Location = new Point(152, 225), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(233, 225), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Ok.Click += btn_Ok_Click;
			Controls.AddRange(new Control[] { lb, clb_Attributes, lb_Sep, tb_Separator, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
		}

		/// <summary>The attributes chosen, in their standard order.</summary>
		public List<string> SelectedAttributes { get { return clb_Attributes.CheckedItems.Cast<string>().ToList(); } }

		private void btn_Ok_Click(object sender, EventArgs e)
		{
			if (clb_Attributes.CheckedItems.Count == 0)
			{
				CustomMessageBox.CustomShowDialog("Please choose at least one attribute.");
				return;
			}
			char separator = String.IsNullOrEmpty(tb_Separator.Text) ? ',' : tb_Separator.Text[0];
			if (m_source != null)
				m_source.ValueConversion = new DAValue(SelectedAttributes, separator);
			DialogResult = DialogResult.OK;
		}
	}
}
