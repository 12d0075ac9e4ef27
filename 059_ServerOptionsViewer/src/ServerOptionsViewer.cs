using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Resources;

namespace ServerOptionsViewer
{
    /// <summary>
    /// Shows the option items of a running UA server (one row per option: its server branch, name and
    /// value) and lets the user change values. The changed options and their new values are in
    /// Changedsettings once the dialog closes with OK.
    /// </summary>
    public class ServerOptionsViewer : Form
    {
        private readonly DataGridView dgv_Options = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            RowHeadersVisible = false,
        };
        private readonly List<UAItem> m_items;

        public Dictionary<UAItem, object> Changedsettings { get; } = new Dictionary<UAItem, object>();

        public ServerOptionsViewer(List<UAItem> serveroptionitems)
        {
            m_items = serveroptionitems ?? new List<UAItem>();
            Text = "OPC Server Options";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(640, 480);

            dgv_Options.Columns.Add("Server", "Server");
            dgv_Options.Columns.Add("Option", "Option");
            dgv_Options.Columns.Add("Value", "Value");
            dgv_Options.Columns[0].ReadOnly = true;
            dgv_Options.Columns[1].ReadOnly = true;
            foreach (var item in m_items)
                dgv_Options.Rows.Add((item.Parent as Resource)?.UserFriendlyName, item.UserFriendlyName, item.Properties.GetValueAsString());

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += Ok_Click;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(dgv_Options);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Collects each option whose text changed, converted to the option's data type.</summary>
        private void Ok_Click(object sender, EventArgs e)
        {
            dgv_Options.EndEdit();
            Changedsettings.Clear();
            for (int i = 0; i < m_items.Count; i++)
            {
                var item = m_items[i];
                var text = Convert.ToString(dgv_Options.Rows[i].Cells[2].Value);
                if (text == item.Properties.GetValueAsString()) continue;
                var type = item.Properties.DataType ?? typeof(string);
                try
                {
                    Changedsettings[item] = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    MessageBox.Show(this, "\"" + text + "\" is not a valid " + type.Name + " for " + item.UserFriendlyName + ".", Text);
                    DialogResult = DialogResult.None;
                    return;
                }
            }
        }
    }
}
