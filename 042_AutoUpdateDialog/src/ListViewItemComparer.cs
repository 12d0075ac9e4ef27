using System;
using System.Collections;
using System.Windows.Forms;

namespace Auto_Update_Dialog
{
    /// <summary>
    /// Orders the destination list: checked entries (to back up) first, then the grey unchecked
    /// ones, each group by name.
    /// </summary>
    class ListViewItemComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            ListViewItem a = (ListViewItem)x;
            ListViewItem b = (ListViewItem)y;
            if (a.Checked != b.Checked)
                return a.Checked ? -1 : 1;
            return string.Compare(a.Text, b.Text, StringComparison.OrdinalIgnoreCase);
        }
    }
}
