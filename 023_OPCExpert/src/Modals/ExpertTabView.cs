using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resources;

namespace OPCExpert
{
	/// <summary>
	/// Shows one list tab (for example the server calculations read from the data pool's cache
	/// file) in a window of its own. Save hands the tab's items to delSaveItems (the cache writer)
	/// and closes; Close leaves the cache as it is.
	/// </summary>
	public class ExpertTabView : Form
	{
		/// <summary>Writes the items; the flag asks to append rather than replace.</summary>
		public Func<List<EItem>, bool, bool> delSaveItems;

		private readonly TabPage m_tab;

		public ExpertTabView(TabPage tab, string title)
		{
			m_tab = tab;
			Text = title;
			StartPosition = FormStartPosition.Manual;
			Size = new Size(800, 500);
			Icon = Properties.Resources.OpcExpert;
			ShowInTaskbar = false;

			var tabs = new TabControl { Dock = DockStyle.Fill };
			if (tab != null)
				tabs.TabPages.Add(tab);
			var panel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
			var btn_Save = new Button { Text = "Save", Size = new Size(75, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right };
			var btn_Close = new Button { Text = "Close", Size = new Size(75, 25), Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
			panel.Controls.Add(btn_Save);
			panel.Controls.Add(btn_Close);
			panel.Layout += (s, e) =>
			{
				btn_Close.Location = new Point(panel.Width - 87, 8);
				btn_Save.Location = new Point(panel.Width - 168, 8);
			};
			btn_Save.Click += btn_Save_Click;
			Controls.Add(tabs);
			Controls.Add(panel);
			CancelButton = btn_Close;
		}

		/// <summary>The items the tab's list shows (each row's Tag).</summary>
		public List<EItem> Items
		{
			get
			{
				var items = new List<EItem>();
				var lv = m_tab?.Controls.OfType<ListView>().FirstOrDefault();
				if (lv == null)
					return items;
				int count = lv.VirtualMode ? lv.VirtualListSize : lv.Items.Count;
				for (int i = 0; i < count; i++)
				{
					if (lv.Items[i].Tag is EItem item)
						items.Add(item);
				}
				return items;
			}
		}

		private void btn_Save_Click(object sender, EventArgs e)
		{
			if (delSaveItems != null && !delSaveItems(Items, false))
			{
				CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("The items could not be saved.");
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
