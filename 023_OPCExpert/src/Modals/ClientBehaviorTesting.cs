using System;
using System.Drawing;
using System.Windows.Forms;

namespace OPCExpert
{
	/// <summary>
	/// Settings of the client behaviour test (custom subscribe): how many subscriptions to make,
	/// how many items each gets and how many are added per call, whether items are added at each
	/// call or all at once, and the pause between calls. The caller runs the test with them after
	/// the dialog closes.
	/// </summary>
	public class ClientBehaviorTesting : Form
	{
		public int iSubcount { get { return (int)num_Subscriptions.Value; } }
		public int iItemsperSub { get { return (int)num_ItemsPerSub.Value; } }
		public int iItemsperAdd { get { return (int)num_ItemsPerAdd.Value; } }
		public bool bAddItemsEachAdd { get { return rb_EachAdd.Checked; } }
		public bool bAddAllItems { get { return rb_AllItems.Checked; } }
		public int iThreadSleep { get { return (int)num_Sleep.Value; } }

		private readonly NumericUpDown num_Subscriptions, num_ItemsPerSub, num_ItemsPerAdd, num_Sleep;
		private readonly RadioButton rb_EachAdd, rb_AllItems;

		public ClientBehaviorTesting()
		{
			Text = "Client Behavior Testing";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(340, 230);
			Icon = Properties.Resources.OpcExpert;

			int y = 12;
			NumericUpDown Row(string label, int value, int max)
			{
				Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
				var n = new NumericUpDown { Location = new Point(230, y), Width = 95, Minimum = 0, Maximum = max, Value = value };
				Controls.Add(n);
				y += 28;
				return n;
			}
			num_Subscriptions = Row("Number of subscriptions:", 1, 10000);
			num_ItemsPerSub = Row("Items per subscription:", 100, 1000000);
			num_ItemsPerAdd = Row("Items per add call:", 10, 1000000);
			num_Sleep = Row("Pause between calls (ms):", 0, 600000);
			rb_EachAdd = new RadioButton { Text = "Add the items in calls of the size above", Location = new Point(12, y), AutoSize = true, Checked = true };
			rb_AllItems = new RadioButton { Text = "Add all the items in one call", Location = new Point(12, y + 24), AutoSize = true };
			Controls.Add(rb_EachAdd);
			Controls.Add(rb_AllItems);

			var btn_Ok = new Button { Text = "Start", Location = new Point(250, 195), Size = new Size(75, 25), DialogResult = DialogResult.OK };
			Controls.Add(btn_Ok);
			AcceptButton = btn_Ok;
		}
	}
}
