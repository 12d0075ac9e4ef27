using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace CSVfileServer.Modals
{
    /// <summary>
    /// About the tool: its name and version, and how a rules configuration is made.
    /// </summary>
    public class HelpForm : Form
    {
        public HelpForm()
        {
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            Text = "About " + name.Name;
            Icon = Properties.Resources.opc_csv_xml;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 260);

            Label text = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = string.Format("{0} {1}\r\n\r\n", name.Name, name.Version) +
                    "1. Open or drop a CSV file: it becomes the first rule, Open source file.\r\n" +
                    "2. Add rules (Create New Rule): set delimiter, header row, columns (ItemID, Name, Value, DataType ...), " +
                    "filter, search and replace, server name, line numbers, transpose. The view shows the data up to the selected rule; " +
                    "double-click a rule to edit it, the arrows reorder it.\r\n" +
                    "3. Save the rules as a .config: it becomes the active configuration of the File Server, which is restarted.\r\n" +
                    "4. Save As with the .xml type writes the items as simulation (reference) XML; Open Tree View shows them."
            };
            Button ok = new Button { Text = "&OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            AcceptButton = ok;
            CancelButton = ok;
            Controls.Add(text);
            Controls.Add(ok);
        }
    }
}
