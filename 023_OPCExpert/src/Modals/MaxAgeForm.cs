using System;
using System.Drawing;
using System.Windows.Forms;

namespace OPCExpert
{
	/// <summary>
	/// Sets an item's maximum age: when ticked, a value older than the age counts as stale. Opens
	/// with the item's age, or with the configured default (Options.MaximumAge, milliseconds) when
	/// the item has none. After OK, Set and ReturnAge hold the choice.
	/// </summary>
	public class MaxAgeForm : Form
	{
		/// <summary>True when the maximum age is used.</summary>
		public bool Set { get; private set; }
		/// <summary>The maximum age chosen (TimeSpan.MaxValue when not used).</summary>
		public TimeSpan ReturnAge { get; private set; } = TimeSpan.MaxValue;

		private readonly CheckBox cb_Use;
		private readonly NumericUpDown num_Age;
		private readonly ComboBox cmb_Unit;
		private static readonly string[] Units = { "Milliseconds", "Seconds", "Minutes", "Hours" };

		public MaxAgeForm(TimeSpan maxAge, int defaultMaximumAge, bool bChecked) : this(maxAge, defaultMaximumAge, bChecked, null) { }

		public MaxAgeForm(TimeSpan maxAge, int defaultMaximumAge, bool bChecked, string itemName)
		{
			Text = String.IsNullOrEmpty(itemName) ? "Maximum Age" : "Maximum Age - " + itemName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(330, 110);
			Icon = Properties.Resources.OpcExpert;

			cb_Use = new CheckBox { Text = "Use a maximum age", Location = new Point(12, 12), AutoSize = true, Checked = bChecked };
			num_Age = new NumericUpDown { Location = new Point(12, 40), Width = 120, Maximum = int.MaxValue, Minimum = 1 };
			cmb_Unit = new ComboBox { Location = new Point(140, 40), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
			cmb_Unit.Items.AddRange(Units);
			cb_Use.CheckedChanged += (s, e) => num_Age.Enabled = cmb_Unit.Enabled = cb_Use.Checked;
			num_Age.Enabled = cmb_Unit.Enabled = bChecked;

			// The age is shown in the largest unit that holds it whole.
			TimeSpan age = maxAge == TimeSpan.MaxValue || maxAge <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(Math.Max(1, defaultMaximumAge)) : maxAge;
			double ms = age.TotalMilliseconds;
			int unit = ms % 3600000 == 0 ? 3 : ms % 60000 == 0 ? 2 : ms % 1000 == 0 ? 1 : 0;
			cmb_Unit.SelectedIndex = unit;
			num_Age.Value = (decimal)Math.Min(int.MaxValue, ms / UnitMilliseconds(unit));

			var btn_Ok = new Button { Text = "OK", Location = new Point(162, 76), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(243, 76), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Ok.Click += (s, e) =>
			{
				Set = cb_Use.Checked;
				ReturnAge = Set ? TimeSpan.FromMilliseconds((double)num_Age.Value * UnitMilliseconds(cmb_Unit.SelectedIndex)) : TimeSpan.MaxValue;
				DialogResult = DialogResult.OK;
			};
			Controls.AddRange(new Control[] { cb_Use, num_Age, cmb_Unit, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
		}

		private static double UnitMilliseconds(int unit)
		{
			switch (unit)
			{
				case 1: return 1000;
				case 2: return 60000;
				case 3: return 3600000;
				default: return 1;
			}
		}
	}
}
