/*
 * Dialog holding a filter string: FilterSet starts as the passed value and changes only when OK
 * copies the text box, which starts empty.
 */
using System;
using System.Windows.Forms;

namespace DebuggingTools
{
	public partial class Filter : Form
	{


		public string FilterSet
		{
			get
			{
				return m_filter;
			}
		}

		private string m_filter = null;

		public Filter(string filter)
		{
			m_filter = filter;
			InitializeComponent();
		}

		private void btn_Clear_Click(object sender, EventArgs e)
		{
			tb_FilterMatch.Clear();
		}

		private void btn_Okay_Click(object sender, EventArgs e)
		{
			m_filter = tb_FilterMatch.Text;
		}


	}
}
