/*
 * Presents a Windows Forms dialog that sets up a Modbus master item, reached over TCP/IP or a
 * serial RTU link, with a backend interface, an address range and a data format. The edit
 * constructor loads an existing ModbusMasterItem into the controls. The event handlers keep the
 * start address, end address, length and data format list consistent with one another. OK turns
 * the chosen range into one or more ModbusMasterItem objects, keyed by a generated browse path in
 * the server's Items collection, and drops the entry of the item being edited. Test probes the
 * connection on the UI thread while a marquee progress dialog runs on a second thread, then closes
 * that dialog and reports the outcome in a message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Debugging;
using Resources;
using CommonInterfaces.Modals;

namespace OPCExpert.Modals
{
    public class AddModbusMasterItem : Form
    {
        /// <summary>
        /// Holds one SerialPort per port name as typed in cbx_ComPort. CreateSerialPort overwrites
        /// an existing entry, so the settings present at the latest OK win. The RTU branches of
        /// btn_OK_Click pass KnownComPorts[comPort] to every item they build.
        /// </summary>
        private Dictionary<string, SerialPort> KnownComPorts = new Dictionary<string, SerialPort>();
        /// <summary>
        /// Created anew by InitializeProgressBar on each Test click and null before the first one,
        /// which is why UpdateProgressBarStatus checks it.
        /// </summary>
        private CustomProgressBar ProgressBar;
        /// <summary>
        /// The item passed to the edit constructor. btn_OK_Click reads its Server and BrowsePath to
        /// reach the items collection and to drop the old entry, so it relies on this field, which
        /// only the edit constructor assigns.
        /// </summary>
        private ModbusMasterItem _refmasterItem;
        public string ServerName;
        /// <summary>
        /// Set to true on the failure paths of both connection tests and to false on success, each
        /// time just before the progress dialog is closed; ShowProgress reads it after its dialog
        /// returns.
        /// </summary>
        private bool _progress_bar_cancelled = false;

        private GroupBox groupBox2;
        private RadioButton rbn_TCP;
        private GroupBox gux_TCP;
        private TextBox tbx_IPAddress;
        private Label label1;
        private NumericUpDown nud_Port;
        private Label label2;
        private RadioButton rbn_RTU;
        private GroupBox gux_RTU;
        private ComboBox cbx_Stopbit;
        private Label label12;
        private ComboBox cbx_Parity;
        private Label label11;
        private TextBox tbx_BaudRate;
        private Label label10;
        private NumericUpDown nud_SlaveID;
        private Label label9;
        private ComboBox cbx_ComPort;
        private Label label8;
        private Button btn_Test;
        private GroupBox groupBox1;
        private Label label7;
        private ComboBox cb_DataFormat;
        private Label label6;
        private NumericUpDown nud_EndAddress;
        private NumericUpDown nud_StartAddress;
        private Label label5;
        private RadioButton rbn_InputRegister;
        private RadioButton rbn_HoldingRegister;
        private RadioButton rbn_DiscreteInput;
        private RadioButton rbn_Coils;
        private Button btn_Cancel;
        private Button btn_OK;
        private Label lbl_Length;
        private NumericUpDown nud_Length;
        private ToolTip tt_Tips;
        private System.ComponentModel.IContainer components = null;



        /// <summary>
        /// Default constructor
        /// </summary>
        public AddModbusMasterItem()
        {
            // InitializeComponent must run first, because it creates every control used below.
            InitializeComponent();
            // Lists the serial port names present when the dialog opens. cbx_ComPort is not a
            // drop-down list, so a name can also be typed in.
            foreach (string portName in SerialPort.GetPortNames())
            {
                cbx_ComPort.Items.Add(portName);
            }

            // Index 0 of each list is "None" parity and "1" stop bit. GetParity and GetStopBits
            // read these selections back, so the lists must never be left without a selection.
            cbx_Parity.SelectedIndex = 0;
            cbx_Stopbit.SelectedIndex = 0;
            // The designer checks Coils by default and leaves both addresses at 0, so the bit
            // suite adds "Boolean" and selects it.
            BitSuite();
        }

        /// <summary>
        /// Constructor that is called when the modal is used in edit mode
        /// </summary>
        /// <param name=" masterItem"></param>
        public AddModbusMasterItem(ModbusMasterItem masterItem)
        {
            InitializeComponent();
            this.Text = "Edit Modbus Item";
           // A non-null serialPort on the item marks it as an RTU item; otherwise the item is
           // loaded as a TCP item.
           var IntialSerialPort = masterItem.serialPort;
            _refmasterItem = masterItem;

            if (IntialSerialPort != null)
            {
                // Checking RTU unchecks TCP, which raises rbn_TCP_CheckedChanged and swaps the
                // enabled groups. Disabling the other radio button keeps an edit from switching
                // transport.
                rbn_RTU.Checked = true;
                rbn_TCP.Enabled = false;
                gux_TCP.Enabled = false;
                gux_RTU.Enabled = true;
                tbx_BaudRate.Text = IntialSerialPort.BaudRate.ToString();
                cbx_ComPort.Text = IntialSerialPort.PortName.ToString();
                // Maps the port's StopBits to the cbx_Stopbit entries "1", "1.5" and "2" at
                // indices 0, 1 and 2. Any other value, such as StopBits.None, is shown as one stop
                // bit.
                switch (IntialSerialPort.StopBits)
                {
                    case StopBits.One:
                        cbx_Stopbit.SelectedIndex = 0;
                        break;
                    case StopBits.OnePointFive:
                        cbx_Stopbit.SelectedIndex = 1;
                        break;
                    case StopBits.Two:
                        cbx_Stopbit.SelectedIndex = 2;
                        break;
                    default:
                        cbx_Stopbit.SelectedIndex = 0;
                        break;
                }

                // Maps Parity onto the order of cbx_Parity: None 0, Even 1, Odd 2, Mark 3, Space
                // 4. GetParity turns the selected text back into the same value, so both must
                // change together.
                switch (IntialSerialPort.Parity)
                {
                    case Parity.None:
                        cbx_Parity.SelectedIndex = 0;
                        break;
                    case Parity.Odd:
                        cbx_Parity.SelectedIndex = 2;
                        break;
                    case Parity.Even:
                        cbx_Parity.SelectedIndex = 1;
                        break;
                    case Parity.Mark:
                        cbx_Parity.SelectedIndex = 3;
                        break;
                    case Parity.Space:
                        cbx_Parity.SelectedIndex = 4;
                        break;
                    default:
                        cbx_Parity.SelectedIndex = 0;
                        break;
                }

                // nud_SlaveID has a designer range of 1 to 247; assigning a value outside Minimum
                // and Maximum makes the NumericUpDown setter throw ArgumentOutOfRangeException.
                nud_SlaveID.Value = masterItem.SlaveID;
            }
            else 
            {
                rbn_TCP.Checked = true;
                rbn_RTU.Enabled = false;
                gux_RTU.Enabled = false;
                gux_TCP.Enabled = true;

                // A loopback address is shown as the first IP address of the server's computer
                // instead. If that lookup throws, for example because First finds an empty list,
                // the stored address is kept.
                if (masterItem.IPAddress == "127.0.0.1")
                {
                    try
                    {
                        tbx_IPAddress.Text = masterItem.Server.Computer.IPAddresses.First().ToString();
                    }
                    catch (Exception)
                    {
                        tbx_IPAddress.Text = masterItem.IPAddress;
                    }
                }
                else
                    tbx_IPAddress.Text = masterItem.IPAddress;

                // nud_Port allows 0 to 65536, so an item port outside that range throws here.
                nud_Port.Value = masterItem.Port;
            }

            // Checking a backend radio button raises its CheckedChanged handler, which already
            // reloads the format list. The explicit BitSuite or ByteSuite call also covers a
            // button that was already checked, such as Coils from the designer, where no event
            // fires. The default branch covers Coils and any other value.
            switch (masterItem.BackendInterface)
            {
                case ModbusMasterItem.BackendInterfaceType.DiscretesInput:
                    rbn_DiscreteInput.Checked = true;
                    BitSuite();
                    break;
                case ModbusMasterItem.BackendInterfaceType.HoldingRegisters:
                    rbn_HoldingRegister.Checked = true;
                    ByteSuite();
                    break;
                case ModbusMasterItem.BackendInterfaceType.InputRegisters:
                    rbn_InputRegister.Checked = true;
                    ByteSuite();
                    break;
                default:
                    rbn_Coils.Checked = true;
                    BitSuite();
                    break;
            }

            // Addresses holds the item's registers in order, so the first is the start and the
            // last the end. With one address only the start is set; the end may stay lower, and
            // GetAddressRange then still yields just the start address.
            if (masterItem.Addresses.Count > 0)
                nud_StartAddress.Value = masterItem.Addresses.First();

            if (masterItem.Addresses.Count > 1)
                nud_EndAddress.Value = masterItem.Addresses.Last();
        }

        #region user input

        /// <summary>
        /// Builds the new items from the controls and closes the dialog with OK. Any exception
        /// inside the try shows a message and returns before DialogResult is set, so the dialog
        /// stays open with the user's input.
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            try
            {
                // The returned text is compared against exact literals below and embedded in every
                // browse path, so it must match GetBackendInterface letter for letter.
                string backendInterface = GetBackendInterface();
                Type objectType = GetObjectType();
                // The as-cast yields null when Server is not a ModbusMasterServer; only the RTU
                // branch uses modbusServer.
                ModbusMasterServer modbusServer = _refmasterItem.Server as ModbusMasterServer;

                List<int> addresses;
                string browsePath = "";
                ModbusMasterItem newItem = null;
                // Start 100 and end 103 give [100, 101, 102, 103]; an end at or below the start
                // gives just [start].
                addresses = GetAddressRange((int)nud_StartAddress.Value, (int)nud_EndAddress.Value);
                if (rbn_TCP.Checked)
                {
                    // Host and port form the prefix of every TCP browse path, for example
                    // "host:502".
                    string url = tbx_IPAddress.Text + ":" + nud_Port.Value.ToString();
                    // Bit interfaces build one item for the whole range. Its path ends in the
                    // single address or in "start-end", for example "host:502 Coils 10-13".
                    if (backendInterface == "Coils" || backendInterface == "Discretes Input")
                    {
                        // bool based types
                        if (addresses.Count == 1) browsePath = url + " " + backendInterface + " " + nud_StartAddress.Value.ToString();
                        else browsePath = url + " " + backendInterface + " " + nud_StartAddress.Value.ToString() + "-" + nud_EndAddress.Value.ToString();
                        newItem = new ModbusMasterItem(_refmasterItem.Server, addresses, backendInterface, browsePath);
                        // Removing the old entry before adding lets an edit that keeps the same
                        // browse path replace its item; otherwise the ContainsKey guard below
                        // would skip the add.
                        if (_refmasterItem.Server.Items.ContainsKey(_refmasterItem.BrowsePath))
                            _refmasterItem.Server.Items.Remove(_refmasterItem.BrowsePath);
                        if (!_refmasterItem.Server.Items.ContainsKey(browsePath))
                            _refmasterItem.Server.Items.Add(browsePath, newItem);
                    }
                    else if ((backendInterface == "Holding Registers" || backendInterface == "Input Registers"))
                    {
                        // byte based types
                        if (objectType == typeof(string))
                        {
                            // String reads the whole register range as one item flagged
                            // ForceString. The check after the branches is what adds it.
                            if (addresses.Count == 1) browsePath = url + " " + backendInterface + " " + nud_StartAddress.Value.ToString();
                            else browsePath = url + " " + backendInterface + " " + nud_StartAddress.Value.ToString() + "-" + nud_EndAddress.Value.ToString();
                            newItem = new ModbusMasterItem(_refmasterItem.Server, addresses, backendInterface, browsePath);
                            newItem.ForceString = true;
                        }
                        else if (objectType == typeof(Int64))
                        {
                            // Long makes one item per group of four consecutive registers, so
                            // 100–107 gives "100-103" and "104-107". Choosing Long sets the end to
                            // start + 3 in cb_DataFormat_SelectedIndexChanged. A count that is not
                            // a multiple of four makes addresses[ii + 3] throw, and the outer
                            // catch shows its message instead of closing.
                            for (int ii = 0; ii < addresses.Count; ii += 4)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString() + "-" + addresses[ii + 3].ToString();
                                newItem = new ModbusMasterItem(_refmasterItem.Server, new List<int> { addresses[ii], addresses[ii + 1], addresses[ii + 2], addresses[ii + 3] }, backendInterface, browsePath);
                                if (!_refmasterItem.Server.Items.ContainsKey(browsePath))
                                    _refmasterItem.Server.Items.Add(browsePath, newItem);
                            }
                        }
                        else if (objectType == typeof(double))
                        {
                            // Double uses the same four-register grouping as Long and flags each
                            // item UseDecimalType.
                            for (int ii = 0; ii < addresses.Count; ii += 4)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString() + "-" + addresses[ii + 3].ToString();
                                newItem = new ModbusMasterItem(_refmasterItem.Server, new List<int> { addresses[ii], addresses[ii + 1], addresses[ii + 2], addresses[ii + 3] }, backendInterface, browsePath);
                                newItem.UseDecimalType = true;
                                if (!_refmasterItem.Server.Items.ContainsKey(browsePath))
                                    _refmasterItem.Server.Items.Add(browsePath, newItem);
                            }
                        }
                        else if (objectType == typeof(int))
                        {
                            // Int makes one item per register pair, so 100–103 gives "100-101" and
                            // "102-103". An odd count makes addresses[ii + 1] throw into the outer
                            // catch.
                            for (int ii = 0; ii < addresses.Count; ii += 2)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString() + "-" + addresses[ii + 1].ToString();
                                newItem = new ModbusMasterItem(_refmasterItem.Server, new List<int> { addresses[ii], addresses[ii + 1] }, backendInterface, browsePath);
                                if (!_refmasterItem.Server.Items.ContainsKey(browsePath))
                                    _refmasterItem.Server.Items.Add(browsePath, newItem);
                            }
                        }
                        else if (objectType == typeof(float))
                        {
                            // Single (Float) uses the same pairing as Int and flags each item
                            // UseDecimalType.
                            for (int ii = 0; ii < addresses.Count; ii += 2)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString() + "-" + addresses[ii + 1].ToString();
                                newItem = new ModbusMasterItem(_refmasterItem.Server, new List<int> { addresses[ii], addresses[ii + 1] }, backendInterface, browsePath);
                                newItem.UseDecimalType = true;
                                if (!_refmasterItem.Server.Items.ContainsKey(browsePath))
                                    _refmasterItem.Server.Items.Add(browsePath, newItem);
                            }
                        }
                        // bit addressing special cases
                        else if (objectType == typeof(bool))
                        {
                            // Boolean over registers makes one ForceBool item per address through
                            // the single-address constructor, each with its own path such as
                            // "host:502 Holding Registers 100".
                            for (int ii = 0; ii < addresses.Count; ii++)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString();
                                newItem = new ModbusMasterItem(_refmasterItem.Server, addresses[ii], backendInterface, browsePath);
                                newItem.ForceBool = true;
                                if (!_refmasterItem.Server.Items.ContainsKey(browsePath))
                                    _refmasterItem.Server.Items.Add(browsePath, newItem);
                            }
                        }
                        else 
                        {
                            // Short, and any format not matched above, makes one item per
                            // register.
                            for (int ii = 0; ii < addresses.Count; ii++)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString();
                                newItem = new ModbusMasterItem(_refmasterItem.Server, addresses[ii], backendInterface, browsePath);
                                if (!_refmasterItem.Server.Items.ContainsKey(browsePath))
                                    _refmasterItem.Server.Items.Add(browsePath, newItem);
                            }
                        }
                        // Adds the last item built under its path. The guard makes this a no-op
                        // after the loops, which already added it, and it is the only add for the
                        // String case.
                        if(!_refmasterItem.Server.Items.ContainsKey(browsePath))
                            _refmasterItem.Server.Items.Add(browsePath, newItem);

                        // The edited item's old entry is removed only after the new items are in
                        // place.
                        if (_refmasterItem.Server.Items.ContainsKey(_refmasterItem.BrowsePath))
                            _refmasterItem.Server.Items.Remove(_refmasterItem.BrowsePath);
                    }
                }
                else if (rbn_RTU.Checked)
                {
                    // Serial paths start with port and slave ID, for example "COM3:1". Register
                    // keys in this branch also append " " + slaveID, giving "COM3:1 Holding
                    // Registers 100-101 1".
                    string url = cbx_ComPort.Text + ":" + nud_SlaveID.Value.ToString();
                    string comPort = cbx_ComPort.Text;
                    // nud_SlaveID stays within 1 to 247, so the cast to byte keeps the value.
                    byte slaveID = (byte)nud_SlaveID.Value;

                    // CreateSerialPort stores a SerialPort under the typed port name, and every
                    // item below looks it up in KnownComPorts by that name.
                    if (!CreateSerialPort())
                    {
                        CustomMessageBox.CustomShowDialog("Ensure that all Com port fields are filled");
                    }

                    // Bit interfaces again get one item for the whole range. The serial
                    // constructor takes no path, so UpdateName sets it afterwards. The key here
                    // carries no slave ID suffix.
                    if (backendInterface == "Coils" || backendInterface == "Discretes Input")
                    {
                        // bool based types
                        if (addresses.Count == 1) browsePath = url + " " + backendInterface + " " + nud_StartAddress.Value.ToString();
                        else browsePath = url + " " + backendInterface + " " + nud_StartAddress.Value.ToString() + "-" + nud_EndAddress.Value.ToString();
                        newItem = new ModbusMasterItem(modbusServer, addresses, backendInterface, KnownComPorts[comPort], slaveID);
                        newItem.UpdateName(browsePath);
                        modbusServer.Items.Add(browsePath, newItem);

                        if (_refmasterItem.Server.Items.ContainsKey(_refmasterItem.BrowsePath))
                            _refmasterItem.Server.Items.Remove(_refmasterItem.BrowsePath);
                    }

                    else if ((backendInterface == "Holding Registers" || backendInterface == "Input Registers"))
                    {
                        // byte based types
                        if (objectType == typeof(string))
                        {
                            if (addresses.Count == 1) browsePath = url + " " + backendInterface + " " + nud_StartAddress.Value.ToString();
                            else browsePath = url + " " + backendInterface + " " + nud_StartAddress.Value.ToString() + "-" + nud_EndAddress.Value.ToString();
                            newItem = new ModbusMasterItem(modbusServer, addresses, backendInterface, KnownComPorts[comPort], slaveID);
                            newItem.UpdateName(browsePath);
                            newItem.ForceString = true;
                        }
                        else if (objectType == typeof(Int64))
                        {
                            // Each group is added only when another group follows (ii + 4 <
                            // count); the last one is added after the branches. For 100–107, ii =
                            // 0 adds "…100-103 1" because 4 < 8, ii = 4 adds nothing, and the
                            // final add stores "…104-107 1".
                            for (int ii = 0; ii < addresses.Count; ii += 4)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString() + "-" + addresses[ii + 3].ToString();
                                newItem = new ModbusMasterItem(modbusServer, new List<int> { addresses[ii], addresses[ii + 1], addresses[ii + 2], addresses[ii + 3] }, backendInterface, KnownComPorts[comPort], slaveID);
                                newItem.UpdateName(browsePath);
                                if (ii + 4 < addresses.Count)
                                    modbusServer.Items.Add(browsePath + " " + slaveID.ToString(), newItem);
                            }
                        }
                        else if (objectType == typeof(double))
                        {
                            // Same deferred adding as Long, with UseDecimalType set on each item.
                            for (int ii = 0; ii < addresses.Count; ii += 4)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString() + "-" + addresses[ii + 3].ToString();
                                newItem = new ModbusMasterItem(modbusServer, new List<int> { addresses[ii], addresses[ii + 1], addresses[ii + 2], addresses[ii + 3] }, backendInterface, KnownComPorts[comPort], slaveID);
                                newItem.UpdateName(browsePath);
                                newItem.UseDecimalType = true;
                                if (ii + 4 < addresses.Count)
                                    modbusServer.Items.Add(browsePath + " " + slaveID.ToString(), newItem);
                            }
                        }
                        else if (objectType == typeof(int))
                        {
                            // Pairs are added while another pair follows (ii + 2 < count). For
                            // 100–103 the loop adds "…100-101 1", and the final add stores
                            // "…102-103 1".
                            for (int ii = 0; ii < addresses.Count; ii += 2)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString() + "-" + addresses[ii + 1].ToString();
                                newItem = new ModbusMasterItem(modbusServer, new List<int> { addresses[ii], addresses[ii + 1] }, backendInterface, KnownComPorts[comPort], slaveID);
                                newItem.UpdateName(browsePath);
                                if (ii + 2 < addresses.Count)
                                    modbusServer.Items.Add(browsePath + " " + slaveID.ToString(), newItem);
                            }
                        }
                        else if (objectType == typeof(float))
                        {
                            // Same deferred pairing as Int, with UseDecimalType set on each item.
                            for (int ii = 0; ii < addresses.Count; ii += 2)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString() + "-" + addresses[ii + 1].ToString();
                                newItem = new ModbusMasterItem(modbusServer, new List<int> { addresses[ii], addresses[ii + 1] }, backendInterface, KnownComPorts[comPort], slaveID);
                                newItem.UpdateName(browsePath);
                                newItem.UseDecimalType = true;
                                if (ii + 2 < addresses.Count)
                                    modbusServer.Items.Add(browsePath + " " + slaveID.ToString(), newItem);
                            }
                        }
                        // bit addressing special cases
                        else if (objectType == typeof(bool))
                        {
                            // One ForceBool item per address; all but the last are added here
                            // under the path plus slave ID.
                            for (int ii = 0; ii < addresses.Count; ii++)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString();
                                newItem = new ModbusMasterItem(modbusServer, new List<int> { addresses[ii] }, backendInterface, KnownComPorts[comPort], slaveID);
                                newItem.UpdateName(browsePath);
                                newItem.ForceBool = true;
                                if (ii + 1 < addresses.Count)
                                    modbusServer.Items.Add(browsePath + " " + slaveID.ToString(), newItem);
                            }
                        }
                        else
                        {
                            // Short and any other format get one item per register, with the same
                            // rule of adding all but the last.
                            for (int ii = 0; ii < addresses.Count; ii++)
                            {
                                browsePath = url + " " + backendInterface + " " + addresses[ii].ToString();
                                newItem = new ModbusMasterItem(modbusServer, new List<int> { addresses[ii] }, backendInterface, KnownComPorts[comPort], slaveID);
                                newItem.UpdateName(browsePath);
                                if (ii + 1 < addresses.Count)
                                    modbusServer.Items.Add(browsePath + " " + slaveID.ToString(), newItem);
                            }
                        }
                         // Appends the slave ID to the last path and adds the last item built: the
                         // final group of a loop, or the single String item.
                         browsePath = browsePath + " " + slaveID.ToString();
                            modbusServer.Items.Add(browsePath, newItem);

                        // As in the TCP branch, the old entry goes only after the new ones are in.
                        if (_refmasterItem.Server.Items.ContainsKey(_refmasterItem.BrowsePath))
                            _refmasterItem.Server.Items.Remove(_refmasterItem.BrowsePath);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure above lands here, including bad indexes, a missing KnownComPorts key
                // or a rejected key in Items.
                CustomMessageBox.CustomShowDialog("Ensure that all network");
                return;
            }

            // Setting DialogResult on a modal form closes it and hands OK back to the caller.
            this.DialogResult = DialogResult.OK;
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // Closes the dialog with Cancel and leaves the server's items untouched.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Checks the field needed by the selected transport, then runs the connection test on this
        /// thread while the progress dialog runs on another. The empty catch keeps a failing test
        /// from escaping the click handler.
        /// </summary>
        private void btn_Test_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(cbx_ComPort.Text) && rbn_RTU.Checked)
            {
                CustomMessageBox.CustomShowDialog("Please enter or select a comPort number before testing", "Modbus Master Test");
            }
            else if (string.IsNullOrWhiteSpace(tbx_IPAddress.Text) && rbn_TCP.Checked)
            {
                CustomMessageBox.CustomShowDialog("Please enter a Computer name or IP Address before testing", "Modbus Master Test");
            }
            else
            {
                try
                {
                    InitializeProgressBar();
                    UpdateProgressBarStatus("Starting Modbus master connection test");
                    // ShowDialog blocks until the dialog closes, so it runs on its own thread.
                    // That leaves this thread free to run the test and later close the dialog.
                    Thread showProgressBarThread = new Thread(() =>
                                                                        {
                                                                            this.ShowProgress(ProgressBar);
                                                                        });
                    showProgressBarThread.Start();

                    // Both test methods close the progress dialog themselves and report through
                    // Setlbl_TestResultText.
                    if (rbn_TCP.Checked)
                        ConnectionTCPTest(ProgressBar, tbx_IPAddress.Text, (int)nud_Port.Value);
                    else
                        ConnectionRTUTest(ProgressBar, cbx_ComPort.Text, (byte)nud_SlaveID.Value);
                }
                catch (Exception)
                {
                   
                }
            }
        }

        /// <summary>
        /// CheckedChanged fires both for the radio button that becomes checked and for the one that
        /// becomes unchecked. Switching between a bit and a register interface therefore calls both
        /// BitSuite and ByteSuite.
        /// </summary>
        private void rbn_Coils_CheckedChanged(object sender, EventArgs e)
        {
            BitSuite();
        }

        /// <summary>
        /// Same as Coils: Discrete Input is a bit interface and gets the bit format list.
        /// </summary>
        private void rbn_DiscreteInput_CheckedChanged(object sender, EventArgs e)
        {
            BitSuite();
        }

        /// <summary>
        /// Holding Registers is a register interface and gets the full format list.
        /// </summary>
        private void rbn_HoldingRegister_CheckedChanged(object sender, EventArgs e)
        {
            ByteSuite();
        }

        /// <summary>
        /// Input Registers is a register interface and gets the full format list.
        /// </summary>
        private void rbn_InputRegister_CheckedChanged(object sender, EventArgs e)
        {
            ByteSuite();
        }

        /// <summary>
        /// Keeps the baud rate digits-only. Control characters such as Backspace pass, and the
        /// designer turns shortcuts off for this box. The text can still be empty or too large for
        /// Int32, which is why readers use TryParse.
        /// </summary>
        private void tbx_BaudRate_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) )
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only rbn_TCP has this handler wired. Both buttons share groupBox2, so switching either
        /// way changes rbn_TCP.Checked and runs it.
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
        /// Bit interfaces reload the format list, so Boolean is offered only while start equals
        /// end. Length is end − start + 1, for example 10 and 13 give 4; an end at or below the
        /// start gives 1.
        /// </summary>
        private void nud_EndAddress_ValueChanged(object sender, EventArgs e)
        {
            if (rbn_Coils.Checked || rbn_DiscreteInput.Checked)
                BitSuite();

            nud_Length.Value = nud_EndAddress.Value > nud_StartAddress.Value ? (nud_EndAddress.Value - nud_StartAddress.Value) + 1 : 1;
        }

        /// <summary>
        /// Mirrors nud_EndAddress_ValueChanged. If moving the start above the end changes the
        /// length to 1, nud_Length_ValueChanged then sets the end to the start.
        /// </summary>
        private void nud_StartAddress_ValueChanged(object sender, EventArgs e)
        {
            if (rbn_Coils.Checked || rbn_DiscreteInput.Checked)
                BitSuite();

            nud_Length.Value = nud_EndAddress.Value > nud_StartAddress.Value ? (nud_EndAddress.Value - nud_StartAddress.Value) + 1 : 1;

        }

        /// <summary>
        /// Sets the end so the range covers the registers the format needs: one for Short and
        /// Boolean, two for Int and Single, four for Long and Double. For example, start 100 with
        /// Double gives end 103 and length 4. Near the 65535 maximum the end is left unchanged, and
        /// String matches no case.
        /// </summary>
        private void cb_DataFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (cb_DataFormat.SelectedItem.ToString().ToLower())
            {
                case "short":
                case "boolean":
                    {
                        nud_EndAddress.Value = nud_StartAddress.Value;
                        break;
                    }
                case "int":
                case "single (float)":
                    {
                        if ((nud_StartAddress.Value + 1) < nud_EndAddress.Maximum)
                            nud_EndAddress.Value = nud_StartAddress.Value + 1;
                        break;
                    }
                case "long":
                case "double":
                    {

                        if ((nud_StartAddress.Value + 3) < nud_EndAddress.Maximum)
                            nud_EndAddress.Value = nud_StartAddress.Value + 3;
                        break;
                    }
            }
        }

        /// <summary>
        /// Selecting index 0 raises SelectedIndexChanged with "Short", which sets the end to the
        /// start. Switching to a register interface therefore collapses the range to one register.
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
        /// Bit interfaces always offer String and add Boolean, selected, only for a single address.
        /// Start 5 and end 5 give Boolean; 5 to 8 gives only String. Either selection leaves the
        /// addresses unchanged.
        /// </summary>
        private void BitSuite()
        {
            cb_DataFormat.Items.Clear();
            cb_DataFormat.Items.Add("String");
            cb_DataFormat.SelectedIndex = 0;

            if (nud_StartAddress.Value == nud_EndAddress.Value)
            {
                cb_DataFormat.Items.Add("Boolean");
                cb_DataFormat.SelectedIndex = 1;
            }


        }

        #endregion

        #region connectinon stuff

        /// <summary>
        /// Checks the TCP port first and sorts the result into reachable, refused or failed. A
        /// failure falls back to a local check or an ICMP ping to word the message. Only a
        /// reachable port goes on to a Modbus read of the selected table. Each outcome closes the
        /// progress dialog and shows a message.
        /// </summary>
        private void ConnectionTCPTest(CustomProgressBar progress_bar, string com, int port)
        {
            Boolean flag = false;
            int code = 0;
            String computer = com;
            int portt = port;
            String text = "OPC Expert was able to reach " + computer + " on port " + portt + " using Modbus.";

            // The EComputer serves the port check, the IsLocal test and the resolved IPAddresses
            // used for the Modbus read.
            EComputer foundComputer = new EComputer(null, computer);

            UpdateProgressBarStatus("Pinging port " + portt + " on " + computer);
            LogTrace.WriteInfo("Modbus test - pinging port " + port + " on " + computer);
            try
            {
                String error_message = "";
                // 10000 is passed as the timeout; flag reports whether the port answered.
                foundComputer.CheckPort(portt, 10000, ref error_message, out flag);

                if (flag) { code = 0; } else { code = 2; } //0: points where test work        2: test failed 
            }
            catch(Exception ex)
            {
                if (ex is System.Net.Sockets.SocketException)
                {
                    // Windows Sockets error 10061 is a refused connection: the host answered, but
                    // nothing accepts on that port.
                    if ((ex as System.Net.Sockets.SocketException).ErrorCode == 10061) { code = 1; } //no application listening on this port
                    else
                    { code = 2; }  //test failed
                }

            }


            // Code 0 falls through to the Modbus read test after this if chain.
            if (code == 0) //work
            {
               
            }
            else if (code == 1) //only problem is there is no modbus server installed on the specified port
            {
                Setlbl_TestResultText("OPC Expert was able to reach " + computer + " on port " + portt + " but no application is listening to this port.  Ensure to Modbus server (slave) on " + computer + " is currently running.");
                this._progress_bar_cancelled = true;
                progress_bar.Close();
                return;
            }
            else //test failed. impossible to ping specified port
            {
                //checking if local host and target host locality
                if (foundComputer.IsLocal)
                {
                    // For the local machine a ping adds nothing, so a failed port check is
                    // reported at once.
                    LogTrace.WriteInfo("Modbus test - Port  " + portt + " on " + computer + " was not avalible");
                    this._progress_bar_cancelled = true;
                    progress_bar.Close();
                    Setlbl_TestResultText("No application is listening to port " + portt + " on Localhost.  Ensure to Modbus server (slave) on " + computer + " is currently running.");
                    return;
                }
                /////////////////////////////////////////////////////
                //not local try to ping the pc

                UpdateProgressBarStatus("Pinging " + computer);
                // An ICMP ping tells a host that answers but blocks the port apart from a host
                // that cannot be reached.
                LogTrace.WriteInfo("Modbus test - Port Ping Failed, Pinging " + computer + " to see if tagert compueter is reachable");
                try
                {
                    string str = "";
                    switch (EComputer.Ping(computer, ref str).Status)
                    {
                        case System.Net.NetworkInformation.IPStatus.Success:
                            this._progress_bar_cancelled = true;
                            progress_bar.Close();
                            Setlbl_TestResultText("OPC Expert was able to reach " + computer + ", but a firewall is blocking port " + portt + ".  Ensure to port " + portt + "  on " + computer + ".");
                            LogTrace.WriteInfo("Modbus test - Pinging  " + computer + " was successful");
                            break;
                        default:
                            this._progress_bar_cancelled = true;
                            progress_bar.Close();
                            Setlbl_TestResultText("Target PC " + computer + " could not be reached.");
                            LogTrace.WriteInfo("Modbus test - Pinging  " + computer + " was unsuccessful");
                            break;
                    }
                }
                catch (Exception)
                {
                    LogTrace.WriteInfo("Modbus test - Pinging  " + computer + " was unsuccessful, Computer could not be reached");
                    this._progress_bar_cancelled = true;
                    progress_bar.Close();
                    Setlbl_TestResultText("Given target PC could not be reached.");
                }
                return;
            }

               try
                {
                    if (rbn_Coils.Checked)
                    {
                        // The read goes to the first resolved IP address. A false result means the
                        // slave answered but rejected reading this table, and that is appended to
                        // the message.
                        if (ModbusMasterServer.TestTCPConnection(foundComputer.IPAddresses[0].ToString(), portt, ModbusMasterItem.BackendInterfaceType.Coils))
                        {
                            text += "  Setup is now ready.";
                            LogTrace.WriteInfo("Modbus test - " + computer + " successfully responed on " + portt + " with a Modbus callback");
                        }
                        else
                        {
                            text += "but Modbus Server (Slave) responded with error \"Coil read not supported\".";
                            LogTrace.WriteInfo("Modbus test - " + computer + " successfully responed on " + portt + " with a Modbus callback, but reading Coils was unsupported");
                        }
                    }
                    else if (rbn_DiscreteInput.Checked)
                    {
                        // Same test for the discrete input table.
                        if (ModbusMasterServer.TestTCPConnection(foundComputer.IPAddresses[0].ToString(), portt, ModbusMasterItem.BackendInterfaceType.DiscretesInput))
                        {
                            text += "  Setup is now ready.";
                            LogTrace.WriteInfo("Modbus test - " + computer + " successfully responed on " + portt + " with a Modbus callback");
                        }
                        else
                        {
                            text += "but Modbus Server (Slave) responded with error \"Discrete Input read not supported\".";
                            LogTrace.WriteInfo("Modbus test - " + computer + " successfully responed on " + portt + " with a Modbus callback, but reading Discrete Inputs was unsupported");
                        }
                    }
                    else if (rbn_HoldingRegister.Checked)
                    {
                        // Same test for the holding register table.
                        if (ModbusMasterServer.TestTCPConnection(foundComputer.IPAddresses[0].ToString(), portt, ModbusMasterItem.BackendInterfaceType.HoldingRegisters))
                        {
                            text += "  Setup is now ready.";
                            LogTrace.WriteInfo("Modbus test - " + computer + " successfully responed on " + portt + " with a Modbus callback");
                        }
                        else
                        {
                            text += "but Modbus Server (Slave) responded with error \"Holding Register read not supported\".";
                            LogTrace.WriteInfo("Modbus test - " + computer + " successfully responed on " + portt + " with a Modbus callback, but reading Holding Registers was unsupported");
                        }
                    }
                    else if (rbn_InputRegister.Checked)
                    {
                        // Same test for the input register table.
                        if (ModbusMasterServer.TestTCPConnection(foundComputer.IPAddresses[0].ToString(), portt, ModbusMasterItem.BackendInterfaceType.InputRegisters))
                        {
                            text += "  Setup is now ready.";
                            LogTrace.WriteInfo("Modbus test - " + computer + " successfully responed on " + portt + " with a Modbus callback");
                        }
                        else
                        {
                            text += "but Modbus Server (Slave) responded with error \"Input Register read not supported\".";
                            LogTrace.WriteInfo("Modbus test - " + computer + " successfully responed on " + portt + " with a Modbus callback, but reading Input Registers was unsupported");
                        }
                    }
                    else
                    {
                        // Reached only when no backend radio button is checked.
                        text = "Target PC " + computer + "  was reached and Modbus connection was establishd, but there was no responce from the slave.";
                    }
                }
                catch (Exception)
                {
                    LogTrace.WriteInfo("Modbus test - " + computer + " did not respond on " + portt + " with a Modbus callback");
                    this._progress_bar_cancelled = true;
                    progress_bar.Close();
                    Setlbl_TestResultText("Target PC " + computer + "  was reached, but nothing was listing for Modbus portocalls on port " + portt + ".");
                    return;
                }
            
           
            // when all is good

            progress_bar.SetMax();
            // The dialog is opened on the other thread and may not have a window handle yet.
            // Waiting in 100 ms steps until it does lets Close and the result settings below act
            // on a shown dialog.
            while (!progress_bar.IsHandleCreated)
            {
                Thread.Sleep(100);
            }
            this._progress_bar_cancelled = false;
            progress_bar.Close();
            // Marks the progress dialog as not cancelled and sets OK as its result before the
            // message appears.
            progress_bar.bCanceled = false;
            progress_bar.DialogResult = System.Windows.Forms.DialogResult.OK;
            Setlbl_TestResultText(text);
        }

        /// <summary>
        /// Validates the baud rate, checks that the port exists and can be opened, then asks the
        /// slave to read the selected table with the same serial settings. Each outcome closes the
        /// progress dialog and shows a message.
        /// </summary>
        private void ConnectionRTUTest(CustomProgressBar progress_bar, String comPort, byte slaveID)
        {
            Boolean flag = false;
            int code = 0;
            int baudRate;

            // The early exits here also wait for the dialog's handle before closing, since the
            // dialog thread was started just before this call.
            if (!Int32.TryParse(tbx_BaudRate.Text, out baudRate))
            {
                this._progress_bar_cancelled = true;
                while (!progress_bar.IsHandleCreated)
                {
                    Thread.Sleep(100);
                }
                progress_bar.Close();
                Setlbl_TestResultText("Invalid baud rate");
                return;
            }

            UpdateProgressBarStatus("Connecting to serial port" + comPort);

            SerialPort sp;
            // The port must be in the system's current list; a typed name that is not present is
            // reported as missing.
            if (!SerialPort.GetPortNames().Any(X => X == comPort))
            {
                LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " was busy or missing");
                this._progress_bar_cancelled = true;
                while (!progress_bar.IsHandleCreated)
                {
                    Thread.Sleep(100);
                }
                progress_bar.Close();
                Setlbl_TestResultText("OPC Expert could not find serial port " + comPort + " because this port does not exist.");
                return;
            }
            else
            {
                // Uses 8 data bits with the chosen parity and stop bits. Opening and closing the
                // port only checks that it can be taken, and the finally block releases it in
                // every case before TestRTUConnection is called with the same port name.
                sp = new SerialPort(comPort, baudRate, GetParity(), 8, GetStopBits());
                try
                {
                    sp.Open();
                }
                catch (Exception exception)
                {
                    LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " could not be opened, Error code: " + exception);
                    sp.Close();
                    this._progress_bar_cancelled = true;
                    progress_bar.Close();
                    Setlbl_TestResultText("OPC Expert is unable to control serial port " + comPort +
                        ".  This port is available, but another application is currently using it.");
                    return;
                }
                finally
                {
                    sp.Close();
                }
                /////////////////////////////////////////////////////

                UpdateProgressBarStatus("Sending Modbus read request to serial port " + comPort);
                // The success text; an unsupported read appends ", but …" to it.
                var text = "OPC Expert validated Modbus protocol communication to SlaveID " + slaveID +
                    " on " + comPort + " (serial port) on " + Environment.MachineName + " (this computer)";
                try
                {
                    if (rbn_Coils.Checked)
                    {
                        // TestRTUConnection receives the same baud rate, parity and stop bits as
                        // the probe above.
                        if (ModbusMasterServer.TestRTUConnection(comPort, slaveID, ModbusMasterItem.BackendInterfaceType.Coils, baudRate, GetParity(), GetStopBits()))
                        {
                            LogTrace.WriteInfo("Modbus test - " + comPort + " successfully responed on slave " + slaveID + " with a Modbus callback");
                        }
                        else
                        {
                            text += ", but SlaveID " + slaveID + " responded with a \"Coil read not supported\" error.";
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
                            text += ", but SlaveID " + slaveID + " responded with a \"Discrete Input read not supported\" error.";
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
                            text += ", but SlaveID " + slaveID + " responded with a \"Holding Register read not supported\" error.";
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
                            text += ", but SlaveID " + slaveID + " responded with a \"Input Register read not supported\" error.";
                            LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " could contact slave " + slaveID + " with a Modbus callback, but reading Input Registers was unsupported");
                        }
                    }
                    else
                    {
                        // Reached only when no backend radio button is checked.
                        text = "OPC Expert was able to reach serial port " + comPort + ", but the listening application does not understand Modbus.";
                        LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " could not contact slave " + slaveID + " with a Modbus callback");
                    }
                }
                catch (Exception)
                {
                    // An exception during the read is reported as a device that does not speak
                    // Modbus.
                    LogTrace.WriteInfo("Modbus test - Serial port " + comPort + " did not conect to slave " + slaveID + " with a Modbus callback");
                    this._progress_bar_cancelled = true;
                    progress_bar.Close();
                    Setlbl_TestResultText("OPC Expert was able to reach serial port " + comPort + ", but the listening application does not understand Modbus.");
                    return;
                }
                // all going well
                progress_bar.SetMax();
                // Same handle wait as in the TCP test before the dialog is closed with OK.
                while (!progress_bar.IsHandleCreated)
                {
                    Thread.Sleep(100);
                }
                this._progress_bar_cancelled = false;
                progress_bar.Close();
                progress_bar.bCanceled = false;
                progress_bar.DialogResult = System.Windows.Forms.DialogResult.OK;
                Setlbl_TestResultText(text);
            }
        }
        #endregion

        #region helpers

        /// <summary>
        /// Turns the parity list text back into a Parity value. Any unknown text gives None.
        /// </summary>
        private Parity GetParity()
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
        /// Maps the three stop bit entries to StopBits. The list has no "0", so StopBits.None comes
        /// only from text outside the list.
        /// </summary>
        private StopBits GetStopBits()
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
        /// Returns true once a SerialPort with the form's settings is stored under the port name.
        /// It returns false when the baud rate is not an integer, the port name is empty, or
        /// construction throws. The port is not opened here.
        /// </summary>
        private Boolean CreateSerialPort()
        {
            try
            {

                int baudRate;
                if (Int32.TryParse(tbx_BaudRate.Text, out baudRate) && cbx_ComPort.Text != "")
                {
                    SerialPort serialPort = new SerialPort(cbx_ComPort.Text, baudRate, GetParity(), 8, GetStopBits());

                    if (KnownComPorts.ContainsKey(cbx_ComPort.Text))
                    {
                        KnownComPorts[cbx_ComPort.Text] = serialPort;
                    }
                    else
                    {
                        KnownComPorts.Add(cbx_ComPort.Text, serialPort);
                    }
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// These exact strings are compared in btn_OK_Click and embedded in browse paths. With no
        /// button checked the result is "Holding Registers".
        /// </summary>
        private String GetBackendInterface()
        {
            if (rbn_Coils.Checked)
            {
                return "Coils";
            }
            else if (rbn_DiscreteInput.Checked)
            {
                return "Discretes Input";
            }
            else if (rbn_HoldingRegister.Checked)
            {
                return "Holding Registers";
            }
            else if (rbn_InputRegister.Checked)
            {
                return "Input Registers";
            }

            return "Holding Registers";
        }

        /// <summary>
        /// Maps the display text of cb_DataFormat to the CLR type that selects the grouping in
        /// btn_OK_Click. Any text not listed maps to bool.
        /// </summary>
        private Type GetObjectType()
        {
            switch (cb_DataFormat.SelectedItem.ToString())
            {
                case "Short":
                    return typeof(Int16);
                case "Int":
                    return typeof(Int32);
                case "Long":
                    return typeof(Int64);
                case "String":
                    return typeof(String);
                case "Boolean":
                    return typeof(Boolean);
                case "Single (Float)":
                    return typeof(Single);
                case "Double":
                    return typeof(double);

                default:
                    return typeof(bool);
            }
        }

        /// <summary>
        /// Marquee style suits a test of unknown length. The location is the form's position plus
        /// half its size, so a form at (200, 100) sized 600 × 330 places the dialog at (500, 265).
        /// </summary>
        private void InitializeProgressBar()
        {
            ProgressBar = new CustomProgressBar();
            ProgressBar.Text = "Connecting to Modbus Slave";
            ProgressBar.SetStyle(ProgressBarStyle.Marquee);
            ProgressBar.SetLocation(this.Location.X + (this.Width / 2), this.Location.Y + (this.Height / 2));
        }

        /// <summary>
        /// Can be called before any progress dialog exists, hence the null check.
        /// </summary>
        private void UpdateProgressBarStatus(string message)
        {
            if (ProgressBar != null)
            {
                ProgressBar.SetLabel(message);
            }
        }

        /// <summary>
        /// Runs on the worker thread started by btn_Test_Click and blocks in ShowDialog until a
        /// test closes the dialog. Exceptions are written to the console so none leaves the thread,
        /// since an unhandled exception on a thread ends the process.
        /// </summary>
        private void ShowProgress(CustomProgressBar pBar)
        {
            try
            {
                DialogResult result = pBar.ShowDialog();
                if (result == DialogResult.OK)
                {
                }
                else if (result == DialogResult.Cancel)
                {
                }

                if (this._progress_bar_cancelled)
                {
                    try
                    {
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine("ShowProgress: " + exception.Message);
                    }
                }
                return;
            }
            catch (Exception exception2)
            {
                Console.WriteLine(exception2);
                return;
            }
        }

        /// <summary>
        /// Shows the result as a modal message box owned by this form and titled "Modbus Master
        /// Test".
        /// </summary>
        private void Setlbl_TestResultText(string text)
        {
            CustomMessageBox.CustomShowDialog(text, "Modbus Master Test", this);
        }

        /// <summary>
        /// Inclusive range: 10 and 13 give [10, 11, 12, 13]. A start at or above the end gives only
        /// the start, so the list is never empty.
        /// </summary>
        private List<int> GetAddressRange(int startAddess, int endAddress)
        {
            List<int> addresses = new List<int>();
            if (startAddess >= endAddress)
            {
                addresses.Add(startAddess);
                return addresses;
            }

            for (int ii = startAddess; ii <= endAddress; ii++)
                addresses.Add(ii);

            return addresses;
        }

        /// <summary>
        /// Sets the end to start + length − 1, so start 100 and length 4 give 103. Start 65530 with
        /// length 10 would need 65539, above the 65535 Maximum; the setter throws and the catch
        /// clamps the end to 65535.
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


        #endregion

        #region Form Location


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container holds the ToolTip created in InitializeComponent, and
            // disposing it releases that tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddModbusMasterItem));
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbn_RTU = new System.Windows.Forms.RadioButton();
            this.rbn_TCP = new System.Windows.Forms.RadioButton();
            this.gux_RTU = new System.Windows.Forms.GroupBox();
            this.cbx_Stopbit = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.cbx_Parity = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.tbx_BaudRate = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.nud_SlaveID = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.cbx_ComPort = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.btn_Test = new System.Windows.Forms.Button();
            this.gux_TCP = new System.Windows.Forms.GroupBox();
            this.tbx_IPAddress = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.nud_Port = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbl_Length = new System.Windows.Forms.Label();
            this.nud_Length = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.cb_DataFormat = new System.Windows.Forms.ComboBox();
            this.nud_EndAddress = new System.Windows.Forms.NumericUpDown();
            this.nud_StartAddress = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.rbn_InputRegister = new System.Windows.Forms.RadioButton();
            this.rbn_HoldingRegister = new System.Windows.Forms.RadioButton();
            this.rbn_DiscreteInput = new System.Windows.Forms.RadioButton();
            this.rbn_Coils = new System.Windows.Forms.RadioButton();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_OK = new System.Windows.Forms.Button();
            this.tt_Tips = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox2.SuspendLayout();
            this.gux_RTU.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_SlaveID)).BeginInit();
            this.gux_TCP.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Port)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Length)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_EndAddress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_StartAddress)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rbn_RTU);
            this.groupBox2.Controls.Add(this.rbn_TCP);
            this.groupBox2.Controls.Add(this.gux_RTU);
            this.groupBox2.Controls.Add(this.btn_Test);
            this.groupBox2.Controls.Add(this.gux_TCP);
            this.groupBox2.Location = new System.Drawing.Point(12, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(361, 233);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Connection Settings";
            // 
            // rbn_RTU
            // 
            this.rbn_RTU.AutoSize = true;
            this.rbn_RTU.Location = new System.Drawing.Point(14, 108);
            this.rbn_RTU.Name = "rbn_RTU";
            this.rbn_RTU.Size = new System.Drawing.Size(48, 17);
            this.rbn_RTU.TabIndex = 14;
            this.rbn_RTU.Text = "&RTU";
            this.rbn_RTU.UseVisualStyleBackColor = true;
            // 
            // rbn_TCP
            // 
            this.rbn_TCP.AutoSize = true;
            this.rbn_TCP.Checked = true;
            this.rbn_TCP.Location = new System.Drawing.Point(15, 19);
            this.rbn_TCP.Name = "rbn_TCP";
            this.rbn_TCP.Size = new System.Drawing.Size(61, 17);
            this.rbn_TCP.TabIndex = 3;
            this.rbn_TCP.TabStop = true;
            this.rbn_TCP.Text = "&TCP/IP";
            this.rbn_TCP.UseVisualStyleBackColor = true;
            this.rbn_TCP.CheckedChanged += new System.EventHandler(this.rbn_TCP_CheckedChanged);
            // 
            // gux_RTU
            // 
            this.gux_RTU.Controls.Add(this.cbx_Stopbit);
            this.gux_RTU.Controls.Add(this.label12);
            this.gux_RTU.Controls.Add(this.cbx_Parity);
            this.gux_RTU.Controls.Add(this.label11);
            this.gux_RTU.Controls.Add(this.tbx_BaudRate);
            this.gux_RTU.Controls.Add(this.label10);
            this.gux_RTU.Controls.Add(this.nud_SlaveID);
            this.gux_RTU.Controls.Add(this.label9);
            this.gux_RTU.Controls.Add(this.cbx_ComPort);
            this.gux_RTU.Controls.Add(this.label8);
            this.gux_RTU.Enabled = false;
            this.gux_RTU.Location = new System.Drawing.Point(6, 110);
            this.gux_RTU.Name = "gux_RTU";
            this.gux_RTU.Size = new System.Drawing.Size(327, 82);
            this.gux_RTU.TabIndex = 5;
            this.gux_RTU.TabStop = false;
            // 
            // cbx_Stopbit
            // 
            this.cbx_Stopbit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbx_Stopbit.FormattingEnabled = true;
            this.cbx_Stopbit.Items.AddRange(new object[] {
            "1",
            "1.5",
            "2"});
            this.cbx_Stopbit.Location = new System.Drawing.Point(275, 48);
            this.cbx_Stopbit.Name = "cbx_Stopbit";
            this.cbx_Stopbit.Size = new System.Drawing.Size(38, 21);
            this.cbx_Stopbit.TabIndex = 10;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(229, 52);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(48, 13);
            this.label12.TabIndex = 8;
            this.label12.Text = "Stopbits:";
            // 
            // cbx_Parity
            // 
            this.cbx_Parity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbx_Parity.FormattingEnabled = true;
            this.cbx_Parity.Items.AddRange(new object[] {
            "None",
            "Even",
            "Odd",
            "Mark",
            "Space"});
            this.cbx_Parity.Location = new System.Drawing.Point(166, 48);
            this.cbx_Parity.Name = "cbx_Parity";
            this.cbx_Parity.Size = new System.Drawing.Size(57, 21);
            this.cbx_Parity.TabIndex = 9;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(131, 52);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(36, 13);
            this.label11.TabIndex = 6;
            this.label11.Text = "Parity:";
            // 
            // tbx_BaudRate
            // 
            this.tbx_BaudRate.Location = new System.Drawing.Point(70, 49);
            this.tbx_BaudRate.Name = "tbx_BaudRate";
            this.tbx_BaudRate.ShortcutsEnabled = false;
            this.tbx_BaudRate.Size = new System.Drawing.Size(55, 20);
            this.tbx_BaudRate.TabIndex = 8;
            this.tbx_BaudRate.Text = "9600";
            this.tbx_BaudRate.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbx_BaudRate_KeyPress);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(5, 52);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(61, 13);
            this.label10.TabIndex = 4;
            this.label10.Text = "Baud Rate:";
            // 
            // nud_SlaveID
            // 
            this.nud_SlaveID.Location = new System.Drawing.Point(210, 20);
            this.nud_SlaveID.Maximum = new decimal(new int[] {
            247,
            0,
            0,
            0});
            this.nud_SlaveID.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nud_SlaveID.Name = "nud_SlaveID";
            this.nud_SlaveID.Size = new System.Drawing.Size(45, 20);
            this.nud_SlaveID.TabIndex = 7;
            this.nud_SlaveID.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(153, 22);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(51, 13);
            this.label9.TabIndex = 2;
            this.label9.Text = "Slave ID:";
            // 
            // cbx_ComPort
            // 
            this.cbx_ComPort.FormattingEnabled = true;
            this.cbx_ComPort.Location = new System.Drawing.Point(60, 18);
            this.cbx_ComPort.Name = "cbx_ComPort";
            this.cbx_ComPort.Size = new System.Drawing.Size(87, 21);
            this.cbx_ComPort.TabIndex = 6;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(5, 22);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(53, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "Com Port:";
            // 
            // btn_Test
            // 
            this.btn_Test.Location = new System.Drawing.Point(258, 198);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(75, 23);
            this.btn_Test.TabIndex = 11;
            this.btn_Test.Text = "Te&st";
            this.btn_Test.UseVisualStyleBackColor = true;
            this.btn_Test.Click += new System.EventHandler(this.btn_Test_Click);
            // 
            // gux_TCP
            // 
            this.gux_TCP.Controls.Add(this.tbx_IPAddress);
            this.gux_TCP.Controls.Add(this.label1);
            this.gux_TCP.Controls.Add(this.nud_Port);
            this.gux_TCP.Controls.Add(this.label2);
            this.gux_TCP.Location = new System.Drawing.Point(6, 21);
            this.gux_TCP.Name = "gux_TCP";
            this.gux_TCP.Size = new System.Drawing.Size(210, 83);
            this.gux_TCP.TabIndex = 4;
            this.gux_TCP.TabStop = false;
            // 
            // tbx_IPAddress
            // 
            this.tbx_IPAddress.Location = new System.Drawing.Point(83, 19);
            this.tbx_IPAddress.Name = "tbx_IPAddress";
            this.tbx_IPAddress.Size = new System.Drawing.Size(111, 20);
            this.tbx_IPAddress.TabIndex = 6;
            this.tbx_IPAddress.Text = "127.0.0.1";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "IP Address:";
            // 
            // nud_Port
            // 
            this.nud_Port.Location = new System.Drawing.Point(83, 44);
            this.nud_Port.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.nud_Port.Name = "nud_Port";
            this.nud_Port.Size = new System.Drawing.Size(111, 20);
            this.nud_Port.TabIndex = 7;
            this.nud_Port.Value = new decimal(new int[] {
            502,
            0,
            0,
            0});
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(45, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Port:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbl_Length);
            this.groupBox1.Controls.Add(this.nud_Length);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.cb_DataFormat);
            this.groupBox1.Controls.Add(this.nud_EndAddress);
            this.groupBox1.Controls.Add(this.nud_StartAddress);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.rbn_InputRegister);
            this.groupBox1.Controls.Add(this.rbn_HoldingRegister);
            this.groupBox1.Controls.Add(this.rbn_DiscreteInput);
            this.groupBox1.Controls.Add(this.rbn_Coils);
            this.groupBox1.Location = new System.Drawing.Point(379, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(189, 221);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Backend Interface";
            // 
            // lbl_Length
            // 
            this.lbl_Length.AutoSize = true;
            this.lbl_Length.Location = new System.Drawing.Point(10, 138);
            this.lbl_Length.Name = "lbl_Length";
            this.lbl_Length.Size = new System.Drawing.Size(43, 13);
            this.lbl_Length.TabIndex = 24;
            this.lbl_Length.Text = "Length:";
            // 
            // nud_Length
            // 
            this.nud_Length.Location = new System.Drawing.Point(83, 135);
            this.nud_Length.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nud_Length.Name = "nud_Length";
            this.nud_Length.Size = new System.Drawing.Size(60, 20);
            this.nud_Length.TabIndex = 25;
            this.nud_Length.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nud_Length.ValueChanged += new System.EventHandler(this.nud_Length_ValueChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(9, 112);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(68, 13);
            this.label7.TabIndex = 23;
            this.label7.Text = "Data Format:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(81, 184);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(10, 13);
            this.label6.TabIndex = 21;
            this.label6.Text = "-";
            // 
            // cb_DataFormat
            // 
            this.cb_DataFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_DataFormat.FormattingEnabled = true;
            this.cb_DataFormat.Location = new System.Drawing.Point(83, 110);
            this.cb_DataFormat.Name = "cb_DataFormat";
            this.cb_DataFormat.Size = new System.Drawing.Size(60, 21);
            this.cb_DataFormat.TabIndex = 9;
            this.cb_DataFormat.SelectedIndexChanged += new System.EventHandler(this.cb_DataFormat_SelectedIndexChanged);
            // 
            // nud_EndAddress
            // 
            this.nud_EndAddress.Location = new System.Drawing.Point(93, 181);
            this.nud_EndAddress.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nud_EndAddress.Name = "nud_EndAddress";
            this.nud_EndAddress.Size = new System.Drawing.Size(57, 20);
            this.nud_EndAddress.TabIndex = 8;
            this.nud_EndAddress.ValueChanged += new System.EventHandler(this.nud_EndAddress_ValueChanged);
            // 
            // nud_StartAddress
            // 
            this.nud_StartAddress.Location = new System.Drawing.Point(17, 181);
            this.nud_StartAddress.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nud_StartAddress.Name = "nud_StartAddress";
            this.nud_StartAddress.Size = new System.Drawing.Size(60, 20);
            this.nud_StartAddress.TabIndex = 7;
            this.nud_StartAddress.ValueChanged += new System.EventHandler(this.nud_StartAddress_ValueChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(10, 166);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(83, 13);
            this.label5.TabIndex = 18;
            this.label5.Text = "Address Range:";
            // 
            // rbn_InputRegister
            // 
            this.rbn_InputRegister.AutoSize = true;
            this.rbn_InputRegister.Location = new System.Drawing.Point(12, 84);
            this.rbn_InputRegister.Name = "rbn_InputRegister";
            this.rbn_InputRegister.Size = new System.Drawing.Size(96, 17);
            this.rbn_InputRegister.TabIndex = 3;
            this.rbn_InputRegister.Text = "&Input Registers";
            this.tt_Tips.SetToolTip(this.rbn_InputRegister, "Input Register is a Read-Only 16-bit (2 byte) register for ");
            this.rbn_InputRegister.UseVisualStyleBackColor = true;
            this.rbn_InputRegister.CheckedChanged += new System.EventHandler(this.rbn_InputRegister_CheckedChanged);
            // 
            // rbn_HoldingRegister
            // 
            this.rbn_HoldingRegister.AutoSize = true;
            this.rbn_HoldingRegister.Location = new System.Drawing.Point(12, 62);
            this.rbn_HoldingRegister.Name = "rbn_HoldingRegister";
            this.rbn_HoldingRegister.Size = new System.Drawing.Size(108, 17);
            this.rbn_HoldingRegister.TabIndex = 2;
            this.rbn_HoldingRegister.Text = "&Holding Registers";
            this.tt_Tips.SetToolTip(this.rbn_HoldingRegister, "Holder Register is a Read/Write 16-bit (2 byte) register for non-Boolean data (in" +
        "teger, float, single, double, string, etc)");
            this.rbn_HoldingRegister.UseVisualStyleBackColor = true;
            this.rbn_HoldingRegister.CheckedChanged += new System.EventHandler(this.rbn_HoldingRegister_CheckedChanged);
            // 
            // rbn_DiscreteInput
            // 
            this.rbn_DiscreteInput.AutoSize = true;
            this.rbn_DiscreteInput.Location = new System.Drawing.Point(12, 39);
            this.rbn_DiscreteInput.Name = "rbn_DiscreteInput";
            this.rbn_DiscreteInput.Size = new System.Drawing.Size(90, 17);
            this.rbn_DiscreteInput.TabIndex = 1;
            this.rbn_DiscreteInput.Text = "&Discrete input";
            this.tt_Tips.SetToolTip(this.rbn_DiscreteInput, "Discrete Input is a Read-Only 1-bit register for Boolean (on/off) data");
            this.rbn_DiscreteInput.UseVisualStyleBackColor = true;
            this.rbn_DiscreteInput.CheckedChanged += new System.EventHandler(this.rbn_DiscreteInput_CheckedChanged);
            // 
            // rbn_Coils
            // 
            this.rbn_Coils.AutoSize = true;
            this.rbn_Coils.Checked = true;
            this.rbn_Coils.Location = new System.Drawing.Point(12, 19);
            this.rbn_Coils.Name = "rbn_Coils";
            this.rbn_Coils.Size = new System.Drawing.Size(47, 17);
            this.rbn_Coils.TabIndex = 6;
            this.rbn_Coils.TabStop = true;
            this.rbn_Coils.Text = "&Coils";
            this.tt_Tips.SetToolTip(this.rbn_Coils, "Coil (also known as Discrete Output) is a Read/Write\r\n 1-bit register for Boolean" +
        " (on/off) data\r\n");
            this.rbn_Coils.UseVisualStyleBackColor = true;
            this.rbn_Coils.CheckedChanged += new System.EventHandler(this.rbn_Coils_CheckedChanged);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(493, 262);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 17;
            this.btn_Cancel.Text = "Ca&ncel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(412, 262);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 16;
            this.btn_OK.Text = "&OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // tt_Tips
            // 
            this.tt_Tips.IsBalloon = true;
            // 
            // AddModbusMasterItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(579, 294);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AddModbusMasterItem";
            this.Text = "Edit Modbus Item";
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.gux_RTU.ResumeLayout(false);
            this.gux_RTU.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_SlaveID)).EndInit();
            this.gux_TCP.ResumeLayout(false);
            this.gux_TCP.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Port)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_Length)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_EndAddress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_StartAddress)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        #endregion

    }
}
