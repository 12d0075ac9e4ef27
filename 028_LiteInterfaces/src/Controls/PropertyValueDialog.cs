using System;
using System.Windows.Forms;

namespace LiteInterfaces.Controls
{
    public partial class PropertyValueDialog : Form
    {
        public PropertyValueDialog()
        {
            InitializeComponent();
        }
        private void NameValueDialog_Load(object sender, EventArgs e)
        {
            CenterToScreen();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // SubItems[1] holds the value; SubItems[0] is the displayed property name.
            // MultiSelect is off, so at most one item is copied. An empty value is not copied,
            // since SetText refuses empty text.
            foreach (var selected_item in listview.SelectedItems)
            {
                string value = ((ListViewItem)selected_item).SubItems[1].Text;
                if (!string.IsNullOrEmpty(value))
                    Clipboard.SetText(value);
            }
        }

        private void listview_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) // if right mouse button clicked
            {
                // get selected item
                if (listview.SelectedItems.Count > 0) // if right-clicked item exists
                {
                    // shows menu at the point the mouse pointer is in
                    contextMenuStrip1.Show(listview, e.Location);
                }
            }
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Known keys get display names. Any other key is shown as given.
        /// </summary>
        private string UserFriendlyPropertyName(string property)
        {
            switch (property)
            {
                case "ComputerName": return "Computer Name";
                case "WorkGroup": return "Member of";
                case "InteractiveUser": return "Interactive User";
                case "IsAdministrator": return "Administrator";
                case "UAC": return "User Account Control";
                case "SystemUptime": return "System Uptime";
                case "IPAddress": return "IP Address";
                case "MacAddress": return "Mac Address";
                case "RouterIPAddress": return "Router IP Address";
                case "RouterMacAddress": return "Router Mac Address";
            }
            return property;
        }
        /// <summary>
        /// A null or empty property throws. Columns are resized to fit their content after every
        /// add.
        /// </summary>
        public void Add(string property, string value)
        {
            if(string.IsNullOrEmpty(property))
            {
                throw new ArgumentNullException();
            }

            ListViewItem lvi = new ListViewItem(UserFriendlyPropertyName(property));
            lvi.SubItems.Add(value);
            listview.Items.Add(lvi);

            listview.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }
    }
}
