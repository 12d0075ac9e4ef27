using System;
using System.Drawing;
using System.Windows.Forms;

namespace Resources.Modals
{
	/// <summary>
	/// Asks the update rate (milliseconds) to subscribe items at, starting from the configured
	/// subscription rate. After OK, Result holds the rate; SetRate shows another rate when the
	/// dialog is asked again.
	/// </summary>
	public class SubscribeForm : Form
	{
		/// <summary>The rate chosen, in milliseconds.</summary>
		public int Result { get; set; }

		private readonly ComboBox cmb_Rate;

		public SubscribeForm(int rate)
		{
			Text = "Subscribe";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(300, 90);
			Icon = OPCExpert.Properties.Resources.OpcExpert;

			var lb = new Label { Text = "Update rate (ms):", Location = new Point(12, 15), AutoSize = true };
			cmb_Rate = new ComboBox { Location = new Point(130, 12), Width = 158 };
			cmb_Rate.Items.AddRange(new object[] { "0", "100", "250", "500", "1000", "2000", "5000", "10000", "60000" });
			var btn_Ok = new Button { Text = "OK", Location = new Point(132, 55), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(213, 55), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Ok.Click += (s, e) =>
			{
				if (!int.TryParse(cmb_Rate.Text.Trim(), out int value) || value < 0)
				{
					CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter the update rate as a whole number of milliseconds (0 or more).");
					return;
				}
				Result = value;
				DialogResult = DialogResult.OK;
			};
			Controls.AddRange(new Control[] { lb, cmb_Rate, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
			SetRate(rate);
		}

		/// <summary>Shows the rate in the dialog.</summary>
		public void SetRate(int rate)
		{
			Result = rate;
			cmb_Rate.Text = rate.ToString();
		}
	}
}
