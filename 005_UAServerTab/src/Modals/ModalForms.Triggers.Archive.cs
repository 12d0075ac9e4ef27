using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Resources;

namespace Modals
{
    public partial class TriggerForm
    {
        /// <summary>
        /// "Specify Items" of the archive-once row: picks the archive items whose sources are read and
        /// archived when the trigger fires (the action's aliases; none means all items).
        /// </summary>
        private void ArchiveConfigure_Click(object sender, EventArgs e)
        {
            var action = (sender as Control)?.Parent?.Tag as SynchronizeAction;
            if (action == null) return;
            var items = (m_CSVServers ?? new List<Resource>()).SelectMany<Resource, EItem>(r => r is EServer ? (r as EServer).Items.Values : r is EItem ? new[] { r as EItem } : new EItem[0]).ToList();
            using (var form = new Form { Text = "Specify Items", StartPosition = FormStartPosition.CenterParent, Size = new System.Drawing.Size(360, 320) })
            {
                var list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
                foreach (var item in items)
                    list.Items.Add(item.Alias ?? item.UserFriendlyName, action.Aliases.Contains(item.Alias ?? item.UserFriendlyName));
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                if (form.ShowDialog(this) == DialogResult.OK)
                    action.Aliases = list.CheckedItems.Cast<string>().ToList();
            }
        }
    }
}
