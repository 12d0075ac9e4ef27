using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resources;

namespace OPCExpert
{
	/// <summary>
	/// Asks the operator to pick one of several resources (for example the archive a dragged item
	/// goes to). After OK, Selection holds the resource chosen.
	/// </summary>
	public class GenericItemSelector : Form
	{
		public Resource Selection { get; private set; }

		private readonly ListBox lb_Items;
		private readonly List<Resource> m_items;

		public GenericItemSelector(List<Resource> items)
		{
			m_items = items ?? new List<Resource>();
			Text = "Select";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(360, 260);
			Icon = Properties.Resources.OpcExpert;

			lb_Items = new ListBox { Location = new Point(12, 12), Size = new Size(336, 200) };
			foreach (var item in m_items)
				lb_Items.Items.Add(item.BrowsePath ?? item.UserFriendlyName);
			if (lb_Items.Items.Count > 0)
				lb_Items.SelectedIndex = 0;
			var btn_Ok = new Button { Text = "OK", Location = new Point(192, 225), Size = new Size(75, 25) };
			var btn_Cancel = new Button { Text = "Cancel", Location = new Point(273, 225), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			btn_Ok.Click += (s, e) => Accept();
			lb_Items.DoubleClick += (s, e) => Accept();
			Controls.AddRange(new Control[] { lb_Items, btn_Ok, btn_Cancel });
			AcceptButton = btn_Ok;
			CancelButton = btn_Cancel;
		}

		private void Accept()
		{
			if (lb_Items.SelectedIndex < 0)
				return;
			Selection = m_items[lb_Items.SelectedIndex];
			DialogResult = DialogResult.OK;
		}
	}
}
