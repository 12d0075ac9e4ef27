using System;
using System.Linq;
using System.Windows.Forms;
using Opc.Ua;

namespace Resources.Modals
{
    /// <summary>
    /// Shows the fields of one alarm or condition event: each field under the name of the select
    /// clause that asked for it (the item's FilterDefinition), in the order the server sent them.
    /// </summary>
    public class ACEventView : Form
    {
        private readonly ListView lv_Fields = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };

        public ACEventView()
        {
            Text = "Alarm and condition event";
            Width = 600;
            Height = 500;
            StartPosition = FormStartPosition.CenterParent;
            lv_Fields.Columns.Add("Field", 220);
            lv_Fields.Columns.Add("Value", 340);
            Controls.Add(lv_Fields);
        }

        public DialogResult ShowDialog(UAItem item, EventFieldList fields)
        {
            Fill(item, fields);
            return ShowDialog();
        }

        public void Fill(UAItem item, EventFieldList fields)
        {
            lv_Fields.Items.Clear();
            if (item != null) Text = "Alarm and condition event (" + item.UserFriendlyName + ")";
            if (fields == null) return;
            var clauses = item?.FilterDefinition?.SelectClauses;
            for (int i = 0; i < fields.EventFields.Count; i++)
            {
                string name = clauses != null && i < clauses.Count
                    ? string.Join("/", clauses[i].BrowsePath.Select(q => q.Name))
                    : "Field " + i;
                object value = fields.EventFields[i].Value;
                string text = value is Array array ? string.Join(", ", array.Cast<object>()) : Convert.ToString(value);
                lv_Fields.Items.Add(new ListViewItem(new[] { name, text }));
            }
        }
    }
}
