/*
 * A topmost form listing trace rows in five columns with an optional substring filter. AddItem
 * marshals calls from other threads onto the UI thread, drops rows whose message column lacks the
 * filter text and scrolls to the newest row; closing clears the list and invokes delFormDeleted
 * with "DebugWindow".
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DebuggingTools
{
	public partial class DebugWindow : Form
	{

		public ListView Listview
		{
			get
			{
				return lv_DebugMessages;
			}
			private set
			{ }
		}


		public delegate void delvoidstring(string key);
		public delvoidstring delFormDeleted = null;
		private string m_filter = null;


		public DebugWindow()
		{
			InitializeComponent();
		}
		public delegate bool delVoidListViewEItem(ListViewItem item);
		protected override void OnClosing(CancelEventArgs e)
		{
			lv_DebugMessages.Items.Clear();
			delFormDeleted?.Invoke("DebugWindow");
			base.OnClosing(e);

		}
		public bool AddItem(ListViewItem item)
		{
			if (lv_DebugMessages.InvokeRequired)
			{
				var invokeItem = new delVoidListViewEItem(AddItem);
				// Invoke blocks until the UI thread has run AddItem, but true is returned even if
				// that call filtered the item out.
				lv_DebugMessages.Invoke(invokeItem, new object[] { item });

				return true;
			}


			// The filter applies only to rows added later; rows already shown stay.
			if (!String.IsNullOrEmpty(m_filter))
			{
				if (!item.SubItems[4].Text.Contains(m_filter))
					return false;
			}

			lv_DebugMessages.Items.Add(item);
			lv_DebugMessages.EnsureVisible(lv_DebugMessages.Items.Count - 1);

			return true;
		}
		void filterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Filter filter = new Filter(m_filter);
			if (filter.ShowDialog() == DialogResult.OK)
				m_filter = filter.FilterSet;
		}


	}
}
