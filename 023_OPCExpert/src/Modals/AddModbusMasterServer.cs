/*
 * Collects a list of Modbus master read items from the user, over TCP or over a serial RTU line,
 * offers a connection test, and then builds a ModbusMasterServer tree of branches and items from
 * that list. Each Add click validates the transport fields, turns the current form values into a
 * ModbusTCPPacks or ModbusRTUPacks value, and appends it both to the list view and to TCPModPacks
 * or RTUModPacks in the same order, which Remove relies on. Once a row is added the other
 * transport radio is disabled, so every row uses the same transport until the list is emptied
 * again. The address, length and data format controls keep each other consistent through their
 * change events. PopulateModbusMasterServer reads only the pack lists and KnownComPorts, not the
 * controls, and expands each pack into items keyed by address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Net;
using System.Threading;
using Debugging;
using CommonInterfaces.Modals;
using Resources;

namespace OPCExpert.Modals
{
    public partial class AddModbusMasterServer : Form
    {
        public struct ModbusTCPPacks
        {
            public string IPPortKey { get; set; }
            public int StartAddress { get; set; }
            public int EndAddress { get; set; }
            public string IPAddress { get; set; }
            public string BranchGroup { get; set; }
            public int Port { get; set; }
            public Type objectType { get; set; }
            public string InterfaceType { get; set; }
        }
        /// <summary>
        /// One serial RTU row. SlaveKey is "port:slave", e.g. "COM3:1", and prefixes the item keys;
        /// ComPort is also the lookup key into KnownComPorts for the serial settings. Address, type
        /// and interface fields follow the same rules as ModbusTCPPacks.
        /// </summary>
        public struct ModbusRTUPacks
        {
            public string SlaveKey { get; set; }
            public string ComPort { get; set; }
            public int StartAddress { get; set; }
            public int EndAddress { get; set; }
            public SerialPort Portinfo { get; set; }
            public string BranchGroup { get; set; }
            public int SlaveID { get; set; }
            public Type objectType { get; set; }
            public string InterfaceType { get; set; }
        }
        /// <summary>
        /// Rows added over TCP, kept in the same order as the list view rows so a list view index
        /// also indexes this list.
        /// </summary>
        public List< AddModbusMasterServer.ModbusTCPPacks> TCPModPacks = new List<AddModbusMasterServer.ModbusTCPPacks>();
        /// <summary>
        /// Rows added over RTU, in list view order like TCPModPacks.
        /// </summary>
        public List<AddModbusMasterServer.ModbusRTUPacks> RTUModPacks = new List<ModbusRTUPacks>();
        /// <summary>
        /// Serial settings per port name; each RTU add replaces the entry for its port, so every
        /// RTU item on that port is built with the settings of the last add.
        /// </summary>
        private Dictionary<string, SerialPort> KnownComPorts = new Dictionary<string, SerialPort>();
        /// <summary>
        /// Progress dialog for the current connection test, replaced on each Test click by
        /// InitializeProgressBar.
        /// </summary>
        private CustomProgressBar ProgressBar = null;
        /// <summary>
        /// Names of existing servers, stored lowercased so btn_OK_Click can compare them without
        /// regard to case.
        /// </summary>
        private List<string> KnownMasterServerNames = new List<string>();
        /// <summary>
        /// Written only when OK succeeds, from the server name box.
        /// </summary>
        public string ServerName;
        /// <summary>
        /// Set true when a test ends early with an error and false when it completes; ShowProgress
        /// reads it after its dialog closes.
        /// </summary>
        private bool _progress_bar_cancelled = false;
        /// <summary>
        /// Becomes true once the user edits the branch name, after which choosing an interface no
        /// longer overwrites it.
        /// </summary>
        private bool _custom_branch_name = false;
        /// <summary>
        /// Builds the controls and sets the starting selections; the constructor that takes known
        /// names and an address chains to this one.
        /// </summary>
        public AddModbusMasterServer()
        {
            InitializeComponent();

            // Clears the placeholder text the designer gives the result label.
            lbl_TestResult.Text = "";

            // Fills the com port list with the serial port names present when the dialog opens;
            // the list is not refreshed later.
            foreach (string x in SerialPort.GetPortNames())
            {
                cbx_ComPort.Items.Add(x);
            }

            // Checking Holding Registers raises the radio CheckedChanged handlers, so the data
            // format list and default branch name start out set for registers. Parity and stop
            // bits start at their first entries, None and 1, so GetParity and GetStopBits find a
            // selection.
            rbn_HoldingRegister.Checked = true;
            cbx_Parity.SelectedIndex = 0;
            cbx_Stopbit.SelectedIndex = 0;
        }
        /// <summary>
        /// Takes the names of servers that already exist and an address to prefill. Names are
        /// stored lowercased for the duplicate check in btn_OK_Click; a null or empty list keeps
        /// the empty default, and a null address keeps the designer text.
        /// </summary>
        public AddModbusMasterServer(List<string> refNames, IPAddress address) : this()
        {
            if(refNames != null && refNames.Count > 0) KnownMasterServerNames = refNames.ConvertAll(x => x.ToLower());
            if(address != null) tbx_IPAddress.Text = address.ToString();
        }

        

        /// <summary>
        /// Closes the dialog with OK only when at least one row has been added, the server name is
        /// not empty and no known server has the same name ignoring case, e.g. "modbus master"
        /// matches a known "Modbus Master". Each failed check shows a message and leaves the dialog
        /// open.
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            if (TCPModPacks.Count() == 0 && RTUModPacks.Count() == 0)
            {
                CustomMessageBox.CustomShowDialog("Add items to the Master and ensure the connections are correct before finalizing.", "OPC Expert", this);
                return;
            }
            else if (String.IsNullOrEmpty(tbx_ServerName.Text))
            {
                CustomMessageBox.CustomShowDialog("The Field \"Server Name\" is empty.", "OPC Expert", this);
                return;
            }

            if (KnownMasterServerNames.Contains(tbx_ServerName.Text.ToLower()))
            {
                CustomMessageBox.CustomShowDialog("Unable to create Modbus master due to another known server having the name \"" + tbx_ServerName.Text + "\".", "OPC Expert", this);
                return;
            }
            // ServerName is written just before DialogResult, so it holds the chosen name whenever
            // the dialog reports OK.
            ServerName = tbx_ServerName.Text;
            DialogResult = DialogResult.OK;
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Turns the current form values into one pack for the checked transport, shows it in the
        /// list view and stores it. Interface and data format set objectType in two steps: the
        /// interface sets a default, then the selected format overrides it. Afterwards the address
        /// range is moved forward by its own length so repeated clicks add consecutive blocks.
        /// </summary>
        private void btn_add_Click(object sender, EventArgs e)
        {
            decimal length = 0;
            if (rbn_TCP.Checked)
            {
                // Only emptiness is checked here; the address text itself is not parsed.
                if (String.IsNullOrWhiteSpace(tbx_IPAddress.Text))
                {
                    CustomMessageBox.CustomShowDialog("Unable to create item: no IP Address was entered", "OPC Expert", MessageBoxIcon.Warning);
                    return;
                }

                ModbusTCPPacks packet = new ModbusTCPPacks();
                packet.IPAddress = tbx_IPAddress.Text;
                packet.Port = (int)nud_Port.Value;
                packet.IPPortKey = packet.IPAddress + ":" + packet.Port.ToString();
                packet.BranchGroup = tbx_BranchName.Text;

                if (rbn_Coils.Checked)
                {
                    packet.InterfaceType = "Coils";
                    packet.objectType = typeof(string);
                }
                if (rbn_DiscreteInput.Checked)
                {
                    packet.InterfaceType = "Discretes Input";
                    packet.objectType = typeof(string);

                }
                if (rbn_HoldingRegister.Checked)
                {
                    packet.InterfaceType = "Holding Registers";
                    packet.objectType = typeof(Int16);
                }
                if (rbn_InputRegister.Checked)
                {
                    packet.InterfaceType = "Input Registers";
                    packet.objectType = typeof(Int16);

                }
                // Format names are compared lowercased, so "Single (Float)" from the list matches
                // "single (float)". Every entry ByteSuite or BitSuite can put in the list has a
                // case here, so the interface default is replaced.
                switch (cb_DataFormat.SelectedItem.ToString().ToLower())
                {
                    case "short":
                        packet.objectType = typeof(Int16);
                        break;
                    case "int":
                        packet.objectType = typeof(Int32);
                        break;
                    case "long":
                        packet.objectType = typeof(Int64);
                        break;
                    case "single (float)":
                        packet.objectType = typeof(Single);
                        break;
                    case "double":
                        packet.objectType = typeof(Double);
                        break;
                    case "string":
                        packet.objectType = typeof(string);
                        break;
                    case "boolean":
                        packet.objectType = typeof(Boolean);
                        break;

                }
                string tmp;
                // Equal values store only StartAddress and show it alone; a reversed pair is
                // swapped so StartAddress is the lower address, e.g. start 12 and end 10 store 10
                // and 12 and show "10-12".
                if (nud_EndAddress.Value == nud_StartAddress.Value)
                {
                    packet.StartAddress = (int)(nud_EndAddress.Value);
                    tmp = packet.StartAddress.ToString();
                }
                else if (nud_EndAddress.Value < nud_StartAddress.Value)
                {
                    packet.StartAddress = (int)(nud_EndAddress.Value);
                    packet.EndAddress = (int)(nud_StartAddress.Value);
                    tmp = packet.StartAddress.ToString() + "-" + packet.EndAddress.ToString();
                }
                else
                {
                    packet.StartAddress = (int)(nud_StartAddress.Value);
                    packet.EndAddress = (int)(nud_EndAddress.Value);                    
                    tmp = packet.StartAddress.ToString() + "-" + packet.EndAddress.ToString();
                }
                packet.BranchGroup = tbx_BranchName.Text;



                // Columns follow the list view headers: key, branch group, address range text,
                // interface, and the format text as selected.
                ListViewItem item = new ListViewItem(new string[] { packet.IPPortKey, packet.BranchGroup, tmp, packet.InterfaceType, cb_DataFormat.SelectedItem.ToString()});
                // Struct equality compares every field, so an identical TCP row is neither shown
                // nor stored a second time. Showing and storing happen together, which keeps list
                // view and pack list indices aligned.
                if (!TCPModPacks.Contains(packet))
                {
                    lv_ItemsOverview.Items.Add(item);
                    TCPModPacks.Add(packet);
                    // Once a TCP row exists the RTU option is disabled so all rows share one
                    // transport.
                    if(rbn_RTU.Enabled)
                    rbn_RTU.Enabled = false;
                }
            }
            

            if(rbn_RTU.Checked)
            {
                // Com port and baud rate must be present, and the baud rate must parse to a
                // positive whole number, before anything is stored.
                if (cbx_ComPort.Text == "")
                {
                    CustomMessageBox.CustomShowDialog("Unable to create item: Please select a valid Com Port", "OPC Expert", MessageBoxIcon.Warning);
                    return;
                }
                if (String.IsNullOrWhiteSpace(tbx_BaudRate.Text))
                {
                    CustomMessageBox.CustomShowDialog("Unable to create item: Please enter a valid Baud Rate", "OPC Expert", MessageBoxIcon.Warning);
                    return;
                }

                ModbusRTUPacks packet = new ModbusRTUPacks();
                // e.g. port "COM3" with slave 1 gives the key "COM3:1".
                packet.SlaveKey = cbx_ComPort.Text + ":" + nud_SlaveID.Value.ToString();
                packet.ComPort = cbx_ComPort.Text;
                packet.SlaveID = (int)nud_SlaveID.Value;
                int baud;
                if (!Int32.TryParse(tbx_BaudRate.Text, out baud) || baud <= 0)
                {
                    CustomMessageBox.CustomShowDialog("Unable to create item: Please enter a valid Baud Rate", "OPC Expert", MessageBoxIcon.Warning);
                    return;
                }
                // Uses 8 data bits with the parity and stop bits chosen in the combo boxes; the
                // port is only described here, not opened.
                SerialPort port = new SerialPort(packet.ComPort, baud, GetParity(), 8, GetStopBits());
                // The latest add for a port name decides the settings every item on that port will
                // use.
                if (KnownComPorts.ContainsKey(packet.ComPort))
                {
                    KnownComPorts[packet.ComPort] = port;
                }
                else
                {
                    KnownComPorts.Add(packet.ComPort, port);
                }
                if (rbn_Coils.Checked)
                {
                    packet.InterfaceType = "Coils";
                    packet.objectType = typeof(string);
                }
                if (rbn_DiscreteInput.Checked)
                {
                    packet.InterfaceType = "Discretes Input";
                    packet.objectType = typeof(string);
                }
                if (rbn_HoldingRegister.Checked)
                {
                    packet.InterfaceType = "Holding Registers";
                    packet.objectType = typeof(Int16);
                }
                if (rbn_InputRegister.Checked)
                {
                    packet.InterfaceType = "Input Registers";
                    packet.objectType = typeof(Int16);
                }
                switch (cb_DataFormat.SelectedItem.ToString().ToLower())
                {
                    case "short":
                        packet.objectType = typeof(Int16);
                        break;
                    case "int":
                        packet.objectType = typeof(Int32);
                        break;
                    case "long":
                        packet.objectType = typeof(Int64);
                        break;
                    case "single (float)":
                        packet.objectType = typeof(Single);
                        break;
                    case "double":
                        packet.objectType = typeof(Double);
                        break;
                    case "string":
                        packet.objectType = typeof(string);
                        break;
                    case "boolean":
                        packet.objectType = typeof(Boolean);
                        break;

                }
                string tmp;
                if (nud_EndAddress.Value == nud_StartAddress.Value)
                {
                    packet.StartAddress = (int)(nud_EndAddress.Value);
                    tmp = packet.StartAddress.ToString();
                }
                else if (nud_EndAddress.Value < nud_StartAddress.Value)
                {
                    packet.StartAddress = (int)(nud_EndAddress.Value);
                    packet.EndAddress = (int)(nud_StartAddress.Value);
                    tmp = packet.StartAddress.ToString() + "-" + packet.EndAddress.ToString();
                }
                else
                {
                    packet.StartAddress = (int)(nud_StartAddress.Value);
                    packet.EndAddress = (int)(nud_EndAddress.Value);
                    tmp = packet.StartAddress.ToString() + "-" + packet.EndAddress.ToString();
                }
                packet.BranchGroup = tbx_BranchName.Text;

                // RTU rows are always shown and stored; no duplicate check is made as for TCP.
                ListViewItem item = new ListViewItem(new string[] { packet.SlaveKey, packet.BranchGroup, tmp, packet.InterfaceType ,cb_DataFormat.SelectedItem.ToString()});
                lv_ItemsOverview.Items.Add(item);
                RTUModPacks.Add(packet);
                // An RTU row disables the TCP option, the mirror of the TCP branch above.
                if(rbn_TCP.Enabled)
                rbn_TCP.Enabled = false; ;
            }
            // The step is the inclusive range size, e.g. start 0 and end 1 give a length of 2.
            // Each bound moves only while it stays below Maximum, and the final assignment to
            // nud_Length makes nud_Length_ValueChanged set end to start plus length minus one,
            // leaving the controls at 2 and 3 in this example.
            length = Math.Abs(nud_EndAddress.Value - nud_StartAddress.Value) + 1;
            if (nud_StartAddress.Maximum > nud_StartAddress.Value + length)
                nud_StartAddress.Value = nud_StartAddress.Value + length;
            if (nud_EndAddress.Maximum > nud_EndAddress.Value + length)
                nud_EndAddress.Value = nud_EndAddress.Value + length;
            nud_Length.Value = length;
        }

        /// <summary>
        /// Removes every selected row from the list view and from the pack list of the checked
        /// transport, then selects the row now sitting at the first removed position, or the new
        /// last row. e.g. with three rows and the last one selected, id is 2, the list shrinks to
        /// two and id steps back to 1.
        /// </summary>
        private void btn_Remove_Click(object sender, EventArgs e)
        {
            if (lv_ItemsOverview.SelectedItems.Count > 0)
            {


                // Index of the first selected row, saved before removal so a neighbouring row can
                // be selected afterwards.
                int id = lv_ItemsOverview.Items.IndexOf(lv_ItemsOverview.SelectedItems[0]);

                foreach (ListViewItem item in lv_ItemsOverview.SelectedItems)
                {
                    // The pack index is read before the row is removed, while the list view and
                    // the pack list still share the same order.
                    if(rbn_TCP.Checked)
                    TCPModPacks.RemoveAt(lv_ItemsOverview.Items.IndexOf(item));
                    else
                    RTUModPacks.RemoveAt(lv_ItemsOverview.Items.IndexOf(item));
                    lv_ItemsOverview.Items.Remove(item);
                }
                if (id >= lv_ItemsOverview.Items.Count && (id > 0))
                    id--;
                // An empty list re-enables both transport options so the next row may use either.
                if (lv_ItemsOverview.Items.Count <= 0)
                {                   
                    rbn_TCP.Enabled = true; 
                    rbn_RTU.Enabled = true; ;
                }
                else
                    lv_ItemsOverview.Items[id].Selected = true;

            }
        }

        /// <summary>
        /// Checks the fields for the chosen transport, then shows a progress dialog on a separate
        /// thread while the test itself runs on this thread. The test methods close the dialog and
        /// report the result in a message box; any exception thrown here is dropped.
        /// </summary>
        private void btn_Test_Click(object sender, EventArgs e)
        {
            lbl_TestResult.Text = "";
            if (nud_Port.Value == null)
            {
                CustomMessageBox.CustomShowDialog("Please enter a port number before testing", "Modbus Master Test");
                return;
            }
            if (String.IsNullOrWhiteSpace(cbx_ComPort.Text) && rbn_RTU.Checked)
            {
                CustomMessageBox.CustomShowDialog("Please enter or select a comPort number before testing", "Modbus Master Test");
                return;
            }

            if (String.IsNullOrWhiteSpace(tbx_IPAddress.Text) && rbn_TCP.Checked)
            {
                CustomMessageBox.CustomShowDialog("Please enter a Computer name or IP Address before testing", "Modbus Master Test");
                return;
            }
            try
            {
                InitializeProgressBar();
                UpdateProgressBarStatus("Starting Modbus master connection test");

                // ShowDialog blocks its thread, so the progress dialog gets its own thread and
                // stays open until a test method closes it.
                Thread tThread = new Thread(() => { ShowProgress(ProgressBar); });
                tThread.Start();
                // The TCP test takes the address text and port; the RTU test takes the com port
                // name and the slave id cast to a byte, which fits because nud_SlaveID allows 1 to
                // 247.
                if (rbn_TCP.Checked)
                    ConnectionTCPTest(ProgressBar, tbx_IPAddress.Text, (int)nud_Port.Value);
                else
                    ConnectionRTUTest(ProgressBar, cbx_ComPort.Text, (byte)nud_SlaveID.Value);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Coils hold single bits, so the format list is rebuilt with the bit formats; the branch
        /// name follows the interface only until the user has typed one.
        /// </summary>
        private void rbn_Coils_CheckedChanged(object sender, EventArgs e)
        {
            BitSuite();
            if(!_custom_branch_name)
            tbx_BranchName.Text = "Coils";

        }

        /// <summary>
        /// Same as the coils handler, for discrete inputs.
        /// </summary>
        private void rbn_DescreteInput_CheckedChanged(object sender, EventArgs e)
        {

            BitSuite();
            if (!_custom_branch_name)
            tbx_BranchName.Text = "Descrete Input";
            
        }

        /// <summary>
        /// Registers offer the multi-register formats through ByteSuite, which selects Short and so
        /// sets the range back to one address.
        /// </summary>
        private void rbn_HoldingRegister_CheckedChanged(object sender, EventArgs e)
        {

            ByteSuite();
            if(!_custom_branch_name)
            tbx_BranchName.Text = "Holding Register";
        }

        /// <summary>
        /// Same as the holding register handler, for input registers.
        /// </summary>
        private void rbn_InputRegister_CheckedChanged(object sender, EventArgs e)
        {

            ByteSuite();
            if (!_custom_branch_name)
            tbx_BranchName.Text = "Input Register";
        }

        /// <summary>
        /// Delete pressed in the list view removes the selected rows as the Remove button does.
        /// </summary>
        private void lv_ItemsOverview_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                btn_Remove_Click(null, null);
            }
        }

        /// <summary>
        /// Wired to the baud rate box; drops any typed character that is neither a digit nor a
        /// control key such as Backspace. The box also has shortcuts disabled, so Ctrl+V cannot
        /// paste other text into it.
        /// </summary>
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// Wired only to the TCP radio, but it runs whenever that radio changes state, including
        /// when checking RTU unchecks it, so it enables the group for whichever transport is
        /// checked and disables the other.
        /// </summary>
        private void rbn_TCP_CheckedChanged(object sender, EventArgs e)
        {


            if (rbn_RTU.Checked)
            {
                gux_TCP.Enabled = false;
                gux_RTU.Enabled = true;
            }
            if (rbn_TCP.Checked)
            {
                gux_TCP.Enabled = true;
                gux_RTU.Enabled = false;
            }
        }
        /// <summary>
        /// For coils and discrete inputs the format list is rebuilt, since Boolean is offered only
        /// for a single address. The length shown is the inclusive count, e.g. start 5 and end 8
        /// give 4; when end is not above start it shows 1.
        /// </summary>
        private void nud_EndAddress_ValueChanged(object sender, EventArgs e)
        {
            if (rbn_Coils.Checked || rbn_DiscreteInput.Checked)
                BitSuite();
            if (nud_EndAddress.Value > nud_StartAddress.Value)
                nud_Length.Value = nud_EndAddress.Value - nud_StartAddress.Value + 1;
            else
                nud_Length.Value = 1;
        }

        /// <summary>
        /// Same rules as nud_EndAddress_ValueChanged, run when the start address moves.
        /// </summary>
        private void nud_StartAddress_ValueChanged(object sender, EventArgs e)
        {
            if (rbn_Coils.Checked || rbn_DiscreteInput.Checked)
                BitSuite();
            if (nud_EndAddress.Value > nud_StartAddress.Value)
                nud_Length.Value = nud_EndAddress.Value - nud_StartAddress.Value + 1;
            else
                nud_Length.Value = 1;
        }


        /// <summary>
        /// Sets the end address so the range covers the registers the format needs: one for Short
        /// and Boolean, two for Int and Single, four for Long and Double, e.g. start 10 with Long
        /// gives end 13 and length 4. String leaves the range as it is. Setting nud_Length then
        /// runs nud_Length_ValueChanged, which recomputes end from start and length.
        /// </summary>
        private void cb_DataFormat_SelectedIndexChanged(object sender, EventArgs e)
        {

            switch (cb_DataFormat.SelectedItem.ToString().ToLower())
            {
                    
                case "short":
                    nud_EndAddress.Value = nud_StartAddress.Value;
                    nud_Length.Value = 1;
                    break;
                case "int":
                    // End moves only while start plus the extra registers stays below the end
                    // Maximum.
                    if(nud_StartAddress.Value + 1< nud_EndAddress.Maximum)  nud_EndAddress.Value = nud_StartAddress.Value+1;
                    nud_Length.Value = 2;
                    break;
                case "long":
                    if (nud_StartAddress.Value + 3 < nud_EndAddress.Maximum) nud_EndAddress.Value = nud_StartAddress.Value + 3;
                    nud_Length.Value = 4;
                    break;
                
                case "single (float)":
                    if (nud_StartAddress.Value + 1 < nud_EndAddress.Maximum) nud_EndAddress.Value = nud_StartAddress.Value + 1;
                    nud_Length.Value = 2;
                    break;
                case "double":
                    if (nud_StartAddress.Value + 3 < nud_EndAddress.Maximum) nud_EndAddress.Value = nud_StartAddress.Value + 3;
                    nud_Length.Value = 4;
                    break;
                case "boolean":
                    nud_EndAddress.Value = nud_StartAddress.Value;
                    nud_Length.Value = 1;
                    break;

            }
        }

        /// <summary>
        /// Keeps end equal to start plus length minus one, e.g. start 100 and length 4 give end
        /// 103. NumericUpDown throws when a value exceeds its Maximum, so a range running past
        /// 65535 is cut off at the Maximum instead.
        /// </summary>
        private void nud_Length_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                nud_EndAddress.Value = nud_StartAddress.Value + nud_Length.Value - 1;
            }
            catch (Exception)
            {
                nud_EndAddress.Value = nud_EndAddress.Maximum;
            }
        }

        /// <summary>
        /// Modified is true only for edits made by the user, not for Text set in code, so only
        /// typing marks the branch name as custom; the flag never goes back to false.
        /// </summary>
        private void tbx_BranchName_TextChanged(object sender, EventArgs e)
        {
            if (((TextBox)sender).Modified)
                if (!_custom_branch_name)
                    _custom_branch_name =true;
        }
        #region MODBUS Connection Test

        /// <summary>
        /// Fills the data format list for register interfaces; selecting the first entry raises
        /// cb_DataFormat_SelectedIndexChanged, which narrows the range to one address for Short.
        /// </summary>
        private void ByteSuite()
        {               
            cb_DataFormat.Items.Clear();
            cb_DataFormat.Items.Add("Short");
            cb_DataFormat.Items.Add("Int");
            cb_DataFormat.Items.Add("Long");
            cb_DataFormat.Items.Add("Single (Float)");
            cb_DataFormat.Items.Add("Double");
            cb_DataFormat.Items.Add("Boolean");
            cb_DataFormat.Items.Add("String");
            cb_DataFormat.SelectedIndex = 0;
        }
        /// <summary>
        /// Fills the data format list for bit interfaces: Boolean only when start equals end, and
        /// String in every case. Selecting index 0 raises cb_DataFormat_SelectedIndexChanged, which
        /// for Boolean keeps end equal to start.
        /// </summary>
        private void BitSuite()
        {
            cb_DataFormat.Items.Clear();
            if (nud_StartAddress.Value == nud_EndAddress.Value)
            {
                cb_DataFormat.Items.Add("Boolean");
            }
            cb_DataFormat.Items.Add("String");
            cb_DataFormat.SelectedIndex = 0;
        }
        /// <summary>
        /// Tests a TCP target in stages and reports the first failing one. timeStamp records the
        /// port check: 0 when reached, 1 for socket error 10061, which is reported as no
        /// application listening, and 2 when not reached or for any other socket error. Code 2
        /// falls back to a ping to tell a blocked port from an unreachable host, and only code 0
        /// goes on to a Modbus read for the checked interface.
        /// </summary>
        private void ConnectionTCPTest(CustomProgressBar progress_bar, string com, int port)
        {
            bool reached = false;
            int timeStamp = 0;
            string computerName = com;
            int tPort = port;
            string response = "OPC Expert was able to reach " + computerName + " on port " + tPort + " using Modbus.";
            // EComputer wraps the target name and is used for the port check, the IsLocal test and
            // the resolved addresses for the Modbus read.
            EComputer testComputer = new EComputer(null, computerName);
            UpdateProgressBarStatus("Pinging port " + tPort + " on " + computerName);
            LogTrace.WriteInfo("Modbus test - pinging port " + tPort + " on " + computerName);
            try
            {
                string errCode = "";
                // Passes 10000 as the timeout; reached decides between code 0 and code 2.
                testComputer.CheckPort(tPort, 10000, ref errCode, out reached);
                if (reached)
                    timeStamp = 0;
                else
                    timeStamp = 2;

            }
            catch (Exception ex)
            {

                // Only socket errors change timeStamp; any other exception leaves it at 0, and the
                // Modbus read below is still attempted.
                if (ex is System.Net.Sockets.SocketException)
                {
                    if ((ex as System.Net.Sockets.SocketException).ErrorCode == 10061)
                        timeStamp = 1;
                    else
                        timeStamp = 2;
                }
            }

            if (timeStamp == 0)
            {
            }
            else if (timeStamp == 1)
            {
                Setlbl_TestResultText("OPC Expert was able to reach " + computerName + " on port " + tPort + " but no application is listening to this port.  Ensure to Modbus server (slave) on " + computerName + " is currently running.");
                _progress_bar_cancelled = true;
                progress_bar.Close();
                return;
            }
            else
            {
                // A local target skips the ping and ends the test with a message that nothing
                // listens on the port.
                if (testComputer.IsLocal)
                {
                    LogTrace.WriteInfo("Modbus test - Port  " + tPort + " on " + computerName + " was not avalible");
                    _progress_bar_cancelled = true;
                    progress_bar.Close();
                    Setlbl_TestResultText("No application is listening to port " + tPort + " on Localhost.  Ensure to Modbus server (slave) on " + computerName + " is currently running.");
                    return;
                }
                UpdateProgressBarStatus("Pinging " + computerName);
                LogTrace.WriteInfo("Modbus test - Port Ping Failed, Pinging " + computerName + " to see if tagert compueter is reachable");
                try
                {
                    string err = "";

                    // A successful ping after a failed port check is reported as a firewall
                    // blocking the port; a failed ping or an exception is reported as an
                    // unreachable host.
                    System.Net.NetworkInformation.PingReply reply = EComputer.Ping(computerName, ref err);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {

                        _progress_bar_cancelled = true;
                        progress_bar.Close();
                        Setlbl_TestResultText("OPC Expert was able to reach " + computerName + ", but a firewall is blocking port " + tPort + ".  Ensure to port " + tPort + "  on " + computerName + ".");
                        LogTrace.WriteInfo("Modbus test - Pinging  " + computerName + " was successful");
                    }
                    else
                    {
                        _progress_bar_cancelled = true;
                        progress_bar.Close();
                        Setlbl_TestResultText("Target PC " + computerName + " could not be reached.");
                        LogTrace.WriteInfo("Modbus test - Pinging  " + computerName + " was unsuccessful");

                    }

                }
                catch (Exception)
                {

                    LogTrace.WriteInfo("Modbus test - Pinging  " + computerName + " was unsuccessful, Computer could not be reached");
                    _progress_bar_cancelled = true;
                    progress_bar.Close();
                    Setlbl_TestResultText("Given target PC could not be reached.");
                }

                // Every code 2 path ends here after closing the progress dialog.
                return;
            }

            try
            {

                // Each interface calls TestTCPConnection with the first resolved address of the
                // target; true adds "Setup is now ready." to response and false appends the
                // matching read-not-supported text.
                if (rbn_Coils.Checked)
                {
                    if (ModbusMasterServer.TestTCPConnection(testComputer.IPAddresses[0].ToString(), tPort, ModbusMasterItem.BackendInterfaceType.Coils))
                    {
                        response += "  Setup is now ready.";
                        LogTrace.WriteInfo("Modbus test - " + computerName + " successfully responed on " + tPort + " with a Modbus callback");
                    }
                    else
                    {
                        response += "but Modbus Server (Slave) responded with error \"Coil read not supported\".";
                        LogTrace.WriteInfo("Modbus test - " + computerName + " successfully responed on " + tPort + " with a Modbus callback, but reading Coils was unsupported");
                    }
                }
                else if (rbn_DiscreteInput.Checked)
                {
                    if (ModbusMasterServer.TestTCPConnection(testComputer.IPAddresses[0].ToString(), tPort, ModbusMasterItem.BackendInterfaceType.DiscretesInput))
                    {
                        response += "  Setup is now ready.";
                        LogTrace.WriteInfo("Modbus test - " + computerName + " successfully responed on " + tPort + " with a Modbus callback");
                    }
                    else
                    {
                        response += "but Modbus Server (Slave) responded with error \"Discrete Input read not supported\".";
                        LogTrace.WriteInfo("Modbus test - " + computerName + " successfully responed on " + tPort + " with a Modbus callback, but reading Discrete Inputs was unsupported");
                    }
                }
                else if (rbn_HoldingRegister.Checked)
                {
                    if (ModbusMasterServer.TestTCPConnection(testComputer.IPAddresses[0].ToString(), tPort, ModbusMasterItem.BackendInterfaceType.HoldingRegisters))
                    {
                        response += "  Setup is now ready.";
                        LogTrace.WriteInfo("Modbus test - " + computerName + " successfully responed on " + tPort + " with a Modbus callback");
                    }
                    else
                    {
                        response += "but Modbus Server (Slave) responded with error \"Holding Register read not supported\".";
                        LogTrace.WriteInfo("Modbus test - " + computerName + " successfully responed on " + tPort + " with a Modbus callback, but reading Holding Registers was unsupported");
                    }
                }
                else if (rbn_InputRegister.Checked)
                {
                    if (ModbusMasterServer.TestTCPConnection(testComputer.IPAddresses[0].ToString(), tPort, ModbusMasterItem.BackendInterfaceType.InputRegisters))
                    {
                        response += "  Setup is now ready.";
                        LogTrace.WriteInfo("Modbus test - " + computerName + " successfully responed on " + tPort + " with a Modbus callback");
                    }
                    else
                    {
                        response += "but Modbus Server (Slave) responded with error \"Input Register read not supported\".";
                        LogTrace.WriteInfo("Modbus test - " + computerName + " successfully responed on " + tPort + " with a Modbus callback, but reading Input Registers was unsupported");
                    }
                }
                else
                {
                    // Reached only when no interface radio is checked.
                    response = "Target PC " + computerName + "  was reached and Modbus connection was establishd, but there was no responce from the slave.";
                }
            }
            catch (Exception)
            {
                // An exception from the read means the port answered but no Modbus reply came
                // back.
                LogTrace.WriteInfo("Modbus test - " + computerName + " did not respond on " + tPort + " with a Modbus callback");
                _progress_bar_cancelled = true;
                progress_bar.Close();

                Setlbl_TestResultText("Target PC " + computerName + "  was reached, but nothing was listing for Modbus portocalls on port " + tPort + ".");
                return;
            }

            // The dialog is closed only after its window handle exists, since ShowProgress runs on
            // another thread and may not have created it yet; it is then marked as not cancelled
            // with result OK before the message is shown.
            progress_bar.SetMax();
            while (!progress_bar.IsHandleCreated)
                Thread.Sleep(100);
            _progress_bar_cancelled = false;
            progress_bar.Close();
            progress_bar.bCanceled = false;
            progress_bar.DialogResult = DialogResult.OK;

            Setlbl_TestResultText(response);
        }
        /// <summary>
        /// Tests a serial slave in three stages: the baud rate must parse, the port must be listed
        /// by the system and open, and the slave must answer a Modbus read for the checked
        /// interface. Each failing stage closes the progress dialog, sets the cancelled flag and
        /// shows its own message.
        /// </summary>
        private void ConnectionRTUTest(CustomProgressBar progress_bar, string comPort, byte slaveID)
        {
            
            bool reached = false;
            int timeStamp = 0;
            int baudRate;

            if(!Int32.TryParse(tbx_BaudRate.Text, out baudRate))
            {
                _progress_bar_cancelled = true;
                progress_bar.Close();
                Setlbl_TestResultText("Invalid baud rate");
                return;
            }

            UpdateProgressBarStatus("Connecting to serial port" + comPort);
            // Port names are compared exactly, so "com3" does not match "COM3".
            if (!SerialPort.GetPortNames().Any(X => X == comPort))
            {
                LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " was busy or missing");
                _progress_bar_cancelled = true;
                progress_bar.Close();
                Setlbl_TestResultText("OPC Expert could not find serial port " + comPort + " because this port does not exist.");
                return;

            }
            // Same serial settings as btn_add_Click builds: 8 data bits with the chosen parity and
            // stop bits.
            var port = new SerialPort(comPort, baudRate, GetParity(), 8, GetStopBits());



            try
            {
                // Opening shows whether another program holds the port; the finally block closes
                // it again whether or not the open succeeded, before the Modbus read starts.
                port.Open();

            }

            catch (Exception ex)
            {

                LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " could not be opened, Error code: " + ex);
                port.Close();
                _progress_bar_cancelled = true;
                progress_bar.Close();
                Setlbl_TestResultText("OPC Expert is unable to control serial port " + comPort + ".  This port is available, but another application is currently using it.");
                return;
            }

            finally
            {
                port.Close();
            }


            UpdateProgressBarStatus("Sending Modbus read request to serial port " + comPort);

            // Starts as the success text; a read-not-supported answer appends its error to it.
            string response = "OPC Expert validated Modbus protocol communication to SlaveID " + slaveID + " on " + comPort + " (serial port) on " + Environment.MachineName + " (this computer)";

            try
            {

                // Each interface calls TestRTUConnection with the same baud rate, parity and stop
                // bits used above; false appends the matching error text.
                if (rbn_Coils.Checked)
                {
                    if (ModbusMasterServer.TestRTUConnection(comPort, slaveID, ModbusMasterItem.BackendInterfaceType.Coils, baudRate, GetParity(), GetStopBits()))
                    {

                        LogTrace.WriteInfo("Modbus test - " + comPort + " successfully responed on slave " + slaveID + " with a Modbus callback");
                    }
                    else
                    {
                        response += ", but SlaveID " + slaveID + " responded with a \"Coil read not supported\" error.";
                        LogTrace.WriteInfo("Modbus test - " + comPort + " could contact slave " + slaveID + " with a Modbus callback, but reading Coils was unsupported");
                    }

                }
                else if (rbn_DiscreteInput.Checked)
                {

                    if (ModbusMasterServer.TestRTUConnection(comPort, slaveID, ModbusMasterItem.BackendInterfaceType.DiscretesInput, baudRate, GetParity(), GetStopBits()))
                    {

                        LogTrace.WriteInfo("Modbus test - " + comPort + " successfully responed on slave " + slaveID + " with a Modbus callback");
                    }
                    else
                    {
                        response += ", but SlaveID " + slaveID + " responded with a \"Discrete Input read not supported\" error.";
                        LogTrace.WriteInfo("Modbus test - " + comPort + " could contact slave " + slaveID + " with a Modbus callback, but reading Discrete Inputs was unsupported");
                    }

                }
                else if (rbn_HoldingRegister.Checked)
                {

                    if (ModbusMasterServer.TestRTUConnection(comPort, slaveID, ModbusMasterItem.BackendInterfaceType.HoldingRegisters, baudRate, GetParity(), GetStopBits()))
                    {

                        LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " successfully connected to slave " + slaveID + " with a Modbus callback");
                    }
                    else
                    {
                        response += ", but SlaveID " + slaveID + " responded with a \"Holding Register read not supported\" error.";
                        LogTrace.WriteInfo("Modbus test - " + comPort + " could contact slave " + slaveID + " with a Modbus callback, but reading Holding Registers was unsupported");
                    }

                }
                else if (rbn_InputRegister.Checked)
                {

                    if (ModbusMasterServer.TestRTUConnection(comPort, slaveID, ModbusMasterItem.BackendInterfaceType.InputRegisters, baudRate, GetParity(), GetStopBits()))
                    {

                        LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " successfully responed on  slave " + slaveID + " with a Modbus callback");
                    }
                    else
                    {
                        response += ", but SlaveID " + slaveID + " responded with a \"Input Register read not supported\" error.";
                        LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " could contact slave " + slaveID + " with a Modbus callback, but reading Input Registers was unsupported");
                    }

                }
                else
                {
                    // Reached only when no interface radio is checked.
                    response = "OPC Expert was able to reach serial port " + comPort + ", but the listening application does not understand Modbus.";
                    LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " could not contact slave " + slaveID + " with a Modbus callback");
                }
            }
            catch (Exception)
            {
                // An exception from the read is reported as a port that answered without
                // understanding Modbus.
                LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " did not conect to slave " + slaveID + " with a Modbus callback");
                _progress_bar_cancelled = true;
                progress_bar.Close();

                Setlbl_TestResultText("OPC Expert was able to reach serial port " + comPort + ", but the listening application does not understand Modbus.");
                return;
            }

            // Same closing sequence as the TCP test: wait for the handle, mark as completed,
            // close, then show the result.
            progress_bar.SetMax();
            while (!progress_bar.IsHandleCreated)
                Thread.Sleep(100);
            _progress_bar_cancelled = false;
            progress_bar.Close();
            progress_bar.bCanceled = false;
            progress_bar.DialogResult = DialogResult.OK;

            Setlbl_TestResultText(response);

        }

        /// <summary>
        /// Maps the parity combo text to the Parity enum; any text outside the five entries gives
        /// None.
        /// </summary>
        Parity GetParity()
        {
            switch (cbx_Parity.SelectedItem.ToString())
            {
                case "Even":
                    return Parity.Even;
                case "Odd":
                    return Parity.Odd;
                case "None":
                    return Parity.None;
                case "Mark":
                    return Parity.Mark;
                case "Space":
                    return Parity.Space;
                default:
                    return Parity.None;

            }
        }
        /// <summary>
        /// Maps the stop bit combo text to StopBits, e.g. "1.5" gives OnePointFive; text not
        /// matched gives None.
        /// </summary>
        StopBits GetStopBits()
        {
            switch (cbx_Stopbit.SelectedItem.ToString())
            {
                case "0":
                    return StopBits.None;
                case "1":
                    return StopBits.One;
                case "2":
                    return StopBits.Two;
                case "1.5":
                    return StopBits.OnePointFive;
                default:
                    return StopBits.None;

            }
        }

        /// <summary>
        /// Creates a new marquee progress dialog and places it at the form's location offset by
        /// half the form's width and height, e.g. a form at 100,100 that is 800 by 450 gives
        /// 500,325.
        /// </summary>
        void InitializeProgressBar()
        {
            ProgressBar = new CustomProgressBar();
            ProgressBar.Text = "Connecting to Modbus Slave";

            ProgressBar.SetStyle(ProgressBarStyle.Marquee);
            ProgressBar.SetLocation(Location.X+(this.Width/2), Location.Y+(this.Height/2));
        }

        /// <summary>
        /// Does nothing until InitializeProgressBar has run, while ProgressBar is still null.
        /// </summary>
        private void UpdateProgressBarStatus(string message)
        {
            if (ProgressBar != null)
            {
                ProgressBar.SetLabel(message);
            }
        }

        
        /// <summary>
        /// Runs on the test thread and blocks there in ShowDialog until a test method closes the
        /// dialog; exceptions are written to the console rather than thrown.
        /// </summary>
        private void ShowProgress(CustomProgressBar pBar)
        {
            try
            {
                
                DialogResult ret = pBar.ShowDialog();

                if (ret == System.Windows.Forms.DialogResult.OK)
                {
                }
                else if (ret == System.Windows.Forms.DialogResult.Cancel)
                {
                    //user clicked Cancel
                }

                if (_progress_bar_cancelled)
                {
                    try
                    {
                    }
                    catch (Exception e2)
                    {
                        Console.WriteLine("ShowProgress: " + e2.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// Shows the text in a message box owned by this form; the result label itself is not
        /// written.
        /// </summary>
        private  void Setlbl_TestResultText(string text)
        {
            
            CustomMessageBox.CustomShowDialog(text, "Modbus Master Test", this);
               
           
        }

        #endregion

        /// <summary>
        /// Lists every address from start to end inclusive, e.g. 10 and 13 give 10, 11, 12, 13. A
        /// start at or above end gives the start alone, which covers single-address packs whose
        /// EndAddress is left at 0.
        /// </summary>
        List<int> GetAddressRange(int startAddess, Int32 endAddress)
        {
            List<int> ret = new List<int>();
            if (startAddess >= endAddress)
            {
                ret.Add(startAddess);
                return ret;
            }
            for (int i = startAddess; i <= endAddress; i++)
                ret.Add(i);
            return ret;

        }
        /// <summary>
        /// Flags Single and Double items for decimal values, then adds the item under the deepest
        /// branch of the path, or at the server root when the path is null or empty.
        /// </summary>
        private void AddPackItem(ModbusMasterServer masterServer, List<ModbusMasterBranch> branches, Type objectType, string key, ModbusMasterItem item)
        {
            if (objectType == typeof(Single) || objectType == typeof(double))
                item.UseDecimalType = true;
            if (branches != null && branches.Count() > 0)
            {
                branches.Last().Items.Add(key, item);
                branches.Last().HasItems = true;
            }
            else
                masterServer.Items.Add(key, item);
        }
        /// <summary>
        /// RTU counterpart of AddPackItem that resolves the branch path itself from
        /// pack.BranchGroup. A blank group, or one that yields no branches, adds at the root and
        /// skips a key already there; any exception from the adds is swallowed.
        /// </summary>
        private void AddRTUItem(ref ModbusMasterServer masterServer, ModbusRTUPacks pack, string key, ModbusMasterItem item)
        {
            if (pack.objectType == typeof(Single) || pack.objectType == typeof(double))
                item.UseDecimalType = true;
            try
            {
                List<ModbusMasterBranch> branches = String.IsNullOrWhiteSpace(pack.BranchGroup) ? null : GetModbusBranches(pack.BranchGroup, ref masterServer);
                if (branches != null && branches.Count() > 0)
                {
                    branches.Last().Items.Add(key, item);
                    branches.Last().HasItems = true;
                }
                else if (!masterServer.Items.ContainsKey(key))
                    masterServer.Items.Add(key, item);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Splits a path like "Plant-&gt;Line1" at each "-&gt;" and returns the branches from top
        /// to bottom, creating any that do not yet exist under the server. The regex splits only
        /// where an even number of double quotes follows, so an arrow inside quotes stays part of a
        /// name, e.g. "\"a-&gt;b\"-&gt;c" gives "\"a-&gt;b\"" and "c". A null server, an empty
        /// path, the root name or "&lt;root&gt;" give an empty list.
        /// </summary>
        List<ModbusMasterBranch> GetModbusBranches(string itemID, ref ModbusMasterServer master)
        {

            if (master == null || string.IsNullOrEmpty(itemID) || itemID.ToLower() == ResourcesLanguage.Language.ROOT || itemID == "<root>")
            {

                return new List<ModbusMasterBranch>();
            }

            List<string> Branchstrings = new List<string>();

            Branchstrings = Regex.Split(itemID,
                  @"->(?=(?:[^""]*""[^""]*"")*(?![^""]*""))").ToList();

            if (Branchstrings.Count() < 1)
                return new List<ModbusMasterBranch>();

            if (Branchstrings != null && itemID != "\"\"")
            {

                ModbusMasterBranch parentBranch = null;

                ModbusMasterBranch duppedBranch = null;

                List<ModbusMasterBranch> Branches = new List<ModbusMasterBranch>();

                // FirstOrDefault on the dictionary yields a pair with a null Value when no name
                // matches, so a missing top branch is created and registered on the server under
                // its name.
                duppedBranch = (ModbusMasterBranch)master.Branches.FirstOrDefault(b => b.Value.UserFriendlyName == Branchstrings[0]).Value;
                if (duppedBranch == null)
                {
                    duppedBranch = new ModbusMasterBranch(master, Branchstrings[0]);
                    master.Branches.Add(duppedBranch.UserFriendlyName, duppedBranch);

                }
                Branches.Add(duppedBranch);

                Branchstrings.RemoveAt(0);

                // Each later segment is looked up among the children of the branch found before it
                // and created there if missing, e.g. "Plant->Line1" yields Plant and then Line1
                // under Plant.
                for (int j = 0; j < Branchstrings.Count(); ++j)
                {
                    parentBranch = duppedBranch;

                    duppedBranch = (ModbusMasterBranch)parentBranch.Branches.FirstOrDefault(b => b.Value.UserFriendlyName == Branchstrings[j]).Value;

                    if (duppedBranch == null)
                    {
                        duppedBranch = new ModbusMasterBranch(parentBranch, Branchstrings[j]);
                        parentBranch.Branches.Add(duppedBranch.UserFriendlyName, duppedBranch);
                    }

                    parentBranch = duppedBranch;
                    Branches.Add(duppedBranch);

                }
                return Branches;
            }
            else
            {
                return new List<ModbusMasterBranch>();
            }
        }
        /// <summary>
        /// Expands every stored pack into ModbusMasterItem objects keyed by address and places each
        /// under its branch path or at the server root. Coils and discrete inputs become one item
        /// for the whole range; register packs split by type: String one item with ForceString,
        /// Long and Double groups of four addresses, Int and Single groups of two, Boolean one item
        /// at the start address with ForceBool, and Short one item per address. In each split loop
        /// every group but the last is added inside the loop, and the last one stays in item and
        /// key for the shared add at the end of the pack.
        /// </summary>
        public void PopulateModbusMasterServer(ref ModbusMasterServer masterServer)
        {
            if (masterServer == null)
                return;
            foreach (ModbusTCPPacks pack in TCPModPacks)
            {

                List<int> addressRange = GetAddressRange(pack.StartAddress, pack.EndAddress);
                string key = "";
                ModbusMasterItem item = null;
                List<ModbusMasterBranch> branches = GetModbusBranches(pack.BranchGroup, ref masterServer);
                if (pack.InterfaceType == "Coils" || pack.InterfaceType == "Discretes Input")
                {

                    if (addressRange.Count == 1)
                        key = pack.IPPortKey + " " + pack.InterfaceType + " " + pack.StartAddress;
                    else
                        key = pack.IPPortKey + " " + pack.InterfaceType + " " + pack.StartAddress + "-" + pack.EndAddress;
                    if (branches != null && branches.Count() > 0)
                        item = new ModbusMasterItem(branches.Last(), addressRange, pack.InterfaceType, key);
                    else
                        item = new ModbusMasterItem(masterServer, addressRange, pack.InterfaceType, key);
                }
                else if (pack.InterfaceType == "Holding Registers" || pack.InterfaceType == "Input Registers")
                {


                    if (pack.objectType == typeof(string))
                    {
                        if (addressRange.Count == 1)
                            key = pack.IPPortKey + " " + pack.InterfaceType + " " + pack.StartAddress;
                        else
                            key = pack.IPPortKey + " " + pack.InterfaceType + " " + pack.StartAddress + "-" + pack.EndAddress;
                        if (branches != null && branches.Count() > 0)
                            item = new ModbusMasterItem(branches.Last(), addressRange, pack.InterfaceType, key);
                        else
                            item = new ModbusMasterItem(masterServer, addressRange, pack.InterfaceType, key);
                        // The whole range is read as one string value, so no splitting happens.
                        item.ForceString = true;
                    }
                    else if (pack.objectType == typeof(Int64) || pack.objectType == typeof(double))
                    {
                        // e.g. Double over 100-107 builds "... 100-103", which is added in the
                        // loop, then "... 104-107", which the shared add below handles.
                        for (int i = 0; i < addressRange.Count; i = i + 4)
                        {
                            key = pack.IPPortKey + " " + pack.InterfaceType + " " + addressRange[i] + "-" + addressRange[i + 3];
                            if (branches != null && branches.Count() > 0)
                                item = new ModbusMasterItem(branches.Last(), new List<int>() { addressRange[i], addressRange[i + 1], addressRange[i + 2], addressRange[i + 3] }, pack.InterfaceType, key);
                            else
                                item = new ModbusMasterItem(masterServer, new List<int>() { addressRange[i], addressRange[i + 1], addressRange[i + 2], addressRange[i + 3] }, pack.InterfaceType, key);
                            if (i + 4 < addressRange.Count)
                                AddPackItem(masterServer, branches, pack.objectType, key, item);
                        }
                    }
                    else if (pack.objectType == typeof(int) || pack.objectType == typeof(Single))
                    {

                        // e.g. Int over 10-13 adds "... 10-11" here and leaves "... 12-13" for the
                        // shared add.
                        for (int i = 0; i < addressRange.Count; i = i + 2)
                        {
                            key = pack.IPPortKey + " " + pack.InterfaceType + " " + addressRange[i] + "-" + addressRange[i + 1];
                            if (branches != null && branches.Count() > 0)
                                item = new ModbusMasterItem(branches.Last(), new List<int>() { addressRange[i], addressRange[i + 1] }, pack.InterfaceType, key);
                            else
                                item = new ModbusMasterItem(masterServer, new List<int>() { addressRange[i], addressRange[i + 1] }, pack.InterfaceType, key);
                            if (i + 2 < addressRange.Count)
                                AddPackItem(masterServer, branches, pack.objectType, key, item);
                        }

                    }

                    else if (pack.objectType == typeof(bool))
                    {
                        // Boolean uses only StartAddress, whatever the range holds.
                        key = pack.IPPortKey + " " + pack.InterfaceType + " " + pack.StartAddress;

                        if (branches != null && branches.Count() > 0) item = new ModbusMasterItem(branches.Last(), pack.StartAddress, pack.InterfaceType, key);
                        else item = new ModbusMasterItem(masterServer, pack.StartAddress, pack.InterfaceType, key);
                        item.ForceBool = true;
                    }
                    else
                    {

                        // Short gives one item per address, e.g. 20-22 gives keys ending 20, 21
                        // and 22, the last of them added below.
                        for (int i = 0; i < addressRange.Count; i++)
                        {
                            key = pack.IPPortKey + " " + pack.InterfaceType + " " + addressRange[i];
                            if (branches != null && branches.Count() > 0)
                                item = new ModbusMasterItem(branches.Last(), addressRange[i], pack.InterfaceType, key);
                            else
                                item = new ModbusMasterItem(masterServer, addressRange[i], pack.InterfaceType, key);
                            if (i + 1 < addressRange.Count)
                                AddPackItem(masterServer, branches, pack.objectType, key, item);
                        }
                    }
                }
                else continue;

                // Shared add for the pack's last or only item; Single and Double items are marked
                // for decimal values as in AddPackItem.
                if (pack.objectType == typeof(Single) || pack.objectType == typeof(double))
                    item.UseDecimalType = true;
                if (branches != null && branches.Count() > 0)
                {
                    branches.Last().Items.Add(key, item);
                    branches.Last().HasItems = true;
                }
                else
                {
                    masterServer.Items.Add(key, item);
                }
            }
            // RTU packs follow the same type rules, but each item carries the serial settings
            // KnownComPorts holds for the pack's port and the slave id as a byte, and UpdateName
            // sets its name to the key.
            foreach (ModbusRTUPacks pack in RTUModPacks)
            {

                List<int> addressRange = GetAddressRange(pack.StartAddress, pack.EndAddress);
                string key = "";
                ModbusMasterItem item = null;
                if (pack.InterfaceType == "Coils" || pack.InterfaceType == "Discretes Input")
                {

                    if (addressRange.Count == 1)
                        key = pack.SlaveKey + " " + pack.InterfaceType + " " + pack.StartAddress;
                    else
                        key = pack.SlaveKey + " " + pack.InterfaceType + " " + pack.StartAddress + "-" + pack.EndAddress;
                    // A coils or discrete item with no branch group is added to the root at once;
                    // the shared add below then finds the key already there and skips it. With a
                    // group, the shared add places it in its branch instead.
                    item = new ModbusMasterItem(masterServer, addressRange, pack.InterfaceType, KnownComPorts[pack.ComPort], (byte)pack.SlaveID);
                    item.UpdateName(key);
                    if (String.IsNullOrWhiteSpace(pack.BranchGroup))
                        masterServer.Items.Add(key, item);
                }
                else if (pack.InterfaceType == "Holding Registers" || pack.InterfaceType == "Input Registers")
                {

                    if (pack.objectType == typeof(string))
                    {


                        if (addressRange.Count == 1)
                            key = pack.SlaveKey + " " + pack.InterfaceType + " " + pack.StartAddress;
                        else
                            key = pack.SlaveKey + " " + pack.InterfaceType + " " + pack.StartAddress + "-" + pack.EndAddress;
                        item = new ModbusMasterItem(masterServer, addressRange, pack.InterfaceType, KnownComPorts[pack.ComPort], (byte)pack.SlaveID);
                        item.UpdateName(key);
                        item.ForceString = true;
                    }
                    else if (pack.objectType == typeof(Int64) || pack.objectType == typeof(double))
                    {

                        for (int i = 0; i < addressRange.Count; i = i + 4)
                        {
                            key = pack.SlaveKey + " " + pack.InterfaceType + " " + addressRange[i] + "-" + addressRange[i + 3];
                            item = new ModbusMasterItem(masterServer, new List<int>() { addressRange[i], addressRange[i + 1], addressRange[i + 2], addressRange[i + 3] }, pack.InterfaceType, KnownComPorts[pack.ComPort], (byte)pack.SlaveID);
                            item.UpdateName(key);
                            if (i + 4 < addressRange.Count)
                                AddRTUItem(ref masterServer, pack, key + " " + pack.SlaveID, item);

                        }
                    }
                    else if (pack.objectType == typeof(int) || pack.objectType == typeof(Single))
                    {

                        for (int i = 0; i < addressRange.Count; i = i + 2)
                        {
                            key = pack.SlaveKey + " " + pack.InterfaceType + " " + addressRange[i] + "-" + addressRange[i + 1];
                            item = new ModbusMasterItem(masterServer, new List<int>() { addressRange[i], addressRange[i + 1] }, pack.InterfaceType, KnownComPorts[pack.ComPort], (byte)pack.SlaveID);
                            item.UpdateName(key);
                            if (i + 2 < addressRange.Count)
                                AddRTUItem(ref masterServer, pack, key + " " + pack.SlaveID, item);

                        }

                    }

                    else if (pack.objectType == typeof(bool))
                    {
                        for (int i = 0; i < addressRange.Count; i = i + 2)
                        {
                            key = pack.SlaveKey + " " + pack.InterfaceType + " " + addressRange[i];
                            item = new ModbusMasterItem(masterServer, new List<int>() { addressRange[i] }, pack.InterfaceType, KnownComPorts[pack.ComPort], (byte)pack.SlaveID);
                            item.UpdateName(key);
                            item.UpdateName(key);
                            item.ForceBool = true;
                            if (i + 2 < addressRange.Count)
                                AddRTUItem(ref masterServer, pack, key + " " + pack.SlaveID, item);
                        }
                    }
                    else
                    {

                        for (int i = 0; i < addressRange.Count; i++)
                        {
                            key = pack.SlaveKey + " " + pack.InterfaceType + " " + addressRange[i];
                            item = new ModbusMasterItem(masterServer, new List<int>() { addressRange[i] }, pack.InterfaceType, KnownComPorts[pack.ComPort], (byte)pack.SlaveID);
                            item.UpdateName(key);
                            if (i + 1 < addressRange.Count)
                                AddRTUItem(ref masterServer, pack, key + " " + pack.SlaveID, item);

                        }
                    }
                    // Gives the last register item the same slave id suffix as the items added
                    // inside the loops, e.g. "COM3:1 Holding Registers 40 1".
                    key = key + " " + pack.SlaveID;
                }
                else continue;
                if (pack.objectType == typeof(Single) || pack.objectType == typeof(double))
                    item.UseDecimalType = true;
                try
                {
                    // With a group the item goes into the deepest branch of the path; any
                    // exception from the adds is swallowed so one failing pack does not stop the
                    // rest.
                    if (!String.IsNullOrWhiteSpace(pack.BranchGroup))
                    {
                        List<ModbusMasterBranch> branches = GetModbusBranches(pack.BranchGroup, ref masterServer);
                        if (branches != null && branches.Count() > 0)
                        {
                            branches.Last().Items.Add(key, item);
                            branches.Last().HasItems = true;
                        }
                        else
                        {
                            masterServer.Items.Add(key, item);
                        }

                    }
                    else
                    {
                        if (!masterServer.Items.ContainsKey(key))
                            masterServer.Items.Add(key, item);
                    }
                }
                catch (Exception) { }
            }


            // When any serial port was configured, the settings of every known port are passed to
            // ExportSerialPorts.
            if (KnownComPorts.Count() > 0)
                Resources.InterProcess.Excelxml.ExportSerialPorts(KnownComPorts.Values.ToList());


        }

    }
}
