using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OPCExpert
{
	/// <summary>
	/// The Ctrl+F find window: the text to look for in the tree, from _SearchNode on. "Find Next"
	/// (and F3 in the main window) raise PropertyChanged("sSearchValue"); the main window then
	/// searches for sSearchValue and selects the next match.
	/// </summary>
	public class FindModal : Form, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>The text last searched for.</summary>
		public string sSearchValue { get; private set; }
		/// <summary>The tree node the search starts at.</summary>
		public TreeNode _SearchNode { get; set; }

		private readonly TextBox tb_Search;

		public FindModal()
		{
			Text = "Find";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			TopMost = true;
			ClientSize = new Size(330, 40);

			tb_Search = new TextBox { Location = new Point(8, 9), Width = 220 };
			var btn_Find = new Button { Text = "Find Next", Location = new Point(236, 7), Size = new Size(86, 25) };
			btn_Find.Click += (s, e) => FindNext();
			Controls.Add(tb_Search);
			Controls.Add(btn_Find);
			AcceptButton = btn_Find;
			KeyPreview = true;
			KeyDown += (s, e) =>
			{
				if (e.KeyCode == Keys.Escape) Close();
				else if (e.KeyCode == Keys.F3) { FindNext(); e.Handled = true; }
			};
		}

		private void FindNext()
		{
			if (String.IsNullOrWhiteSpace(tb_Search.Text))
				return;
			sSearchValue = tb_Search.Text;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(sSearchValue)));
		}
	}
}
