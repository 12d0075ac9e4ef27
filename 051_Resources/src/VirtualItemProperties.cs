/*
 * Provides a Windows Forms dialog for creating and editing calculation items, whose expression is
 * evaluated over a set of input items. Each constructor sets the update-rate controls, a default
 * data type and the input list, then records a CalculationDialogMode. That mode later decides
 * whether TestCalculation pulls item identifiers out of the expression text and creates OPC UA
 * references for them. Inputs live in InputItems and are mirrored as rows in dgv_Items, and
 * AddItemToGridView keeps the two in step. TestCalculation connects each input's server and reads
 * current values, then RunCalculation feeds those values to an RPN calculator and shows the result
 * in a message box.
 */
using CommonInterfaces;
using CommonInterfaces.Modals;
using Debugging;
using Nevron.Chart;
using Opc.Ua;
using Resources.InterProcess;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static Debugging.LogTrace;
using static System.Collections.Specialized.BitVector32;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using MessageBox = System.Windows.Forms.MessageBox;
using Task = System.Threading.Tasks.Task;

namespace Resources
{


    public partial class VirtualItemProperties : Form
    {
        /// <summary>
        /// Server that new item references are created against. The edit constructor takes it from
        /// the edited item; otherwise AddInputItems resolves it from the first identifier it
        /// processes and reuses it for every later one.
        /// </summary>
        UAServer _ParentServer = null;
        /// <summary>
        /// Resources the calculation reads from. RunCalculation keys their values by calculation
        /// identifier, and AddItemToGridView appends to this list whenever it adds a row for an
        /// item not yet listed.
        /// </summary>
        public List<Resource> InputItems { get; set; } = new List<Resource>();
        /// <summary>
        /// Alias strings given to the edit constructor; each becomes a text-only grid row whose Tag
        /// is the alias string rather than an item.
        /// </summary>
        public List<string> InputAliases { get; set; } = new List<string>();
        /// <summary>
        /// Set by the bridge-mode constructor when the first input is a UAItem that itself carries
        /// a formula.
        /// </summary>
        public bool HasCalculationInputItem { get; set; } = false;

        Size PreviousSize;
        Point PreviousLocation;
        AnchorStyles PreviousTopAnchors = AnchorStyles.None;
        AnchorStyles PreviousBottomAnchors = AnchorStyles.None;
        AnchorStyles PreviousButtonAnchors = AnchorStyles.None;
        Size PreviousMinimumSize;
        public dItemAdded ItemAdded;
        public UAItem _UAItemEditMode;
        /// <summary>
        /// Starts as CreateMode, and the constructor taking an EVirtualServer leaves it there.
        /// TestCalculation only parses references from the expression in BridgeMode and EditMode.
        /// </summary>
        public CalculationDialogMode DialogMode { get; set; } = CalculationDialogMode.CreateMode;
        public bool EditCalculationItemMode { get; set; } = false;
        public List<Resource> ListToCreate = new List<Resource>();
        /// <summary>
        /// Cleared only when an existing virtual item is displayed; the create paths leave it true.
        /// </summary>
        bool bNewItem = true;
        public EVirtualItem CurrentItemInForm;
        Dictionary<string, Resource> VirtualDictionary = new Dictionary<string, Resource>();
        public delboolisCalculationAlreadyInListView delisCalculationAlreadyInListView = null;
        private EVirtualServer _virtualserver;
        private bool bDontSubscribe;
        public delVirtualItemCreateVirtualItem delCreateVirtualItem = null;
        public delVoidSubscribeItem delSubscribeItem = null;
        public delVoidGrabAllTreeChildItems delGrabAllTreeChildItems = null;
        public delVoidCheckWindowsException delCheckWindowsException = null;
        public EventHandler RestartUAServerManagerDelegate;
        private bool apply_success = false;
        public ApplyCalculationEditDelegate ApplyCalculationEdit;
        public AddCalculationDelegate AddCalculation;
        public CheckExistingCalculationDelegate CheckForExistingCalculation;

        private IContainer components = null;

        /// <summary>
        /// Each i-prefixed getter yields text that is spliced into a generated expression. When the
        /// matching checkbox is ticked, the text box content is wrapped in double quotes, so Tag1
        /// becomes "Tag1"; otherwise the numeric box value is used as plain digits, such as 25. The
        /// setters discard what is assigned.
        /// </summary>
        public string iFrom { get { return cb_FromInput.Checked ? "\"" + tb_FromInput.Text + "\"" : nud_From.Value.ToString(); } private set { } }
        public string iTo { get { return cb_ToInput.Checked ? "\"" + tb_ToInput.Text + "\"" : nud_To.Value.ToString(); } private set { } }
        public string iScanRate { get { return cb_ScanInput.Checked ? "\"" + tb_ScanInput.Text + "\"" : nud_ScanRate.Value.ToString(); } private set { } }
        public string iTimePeriod { get { return cb_TimeInput.Checked ? "\"" + tb_TimeInput.Text + "\"" : nud_TimePeriod.Value.ToString(); } private set { } }
        public string iChangeAmount { get { return cb_ChangeInput.Checked ? "\"" + tb_ChangeInput.Text + "\"" : nud_ChangeAmount.Value.ToString(); } private set { } }
        /// <summary>
        /// True when the ramp is defined by a step size rather than a time period;
        /// DisplayExpression picks the ramp formula from it.
        /// </summary>
        public bool bChangeAmount { get { return rbtn_ChangeAmount.Checked; } private set { } }
        private bool called_from_ok_button = false;
        public string ItemName { get { return tb_Name.Text; } set { tb_Name.Text = value; } }
        public string Expression { get { return tb_Expression.Text; } set { tb_Expression.Text = value; } }
        public CsvCalculationFile Record { get; set; } = null;
        /// <summary>
        /// The getter prefixes "System." to the combo text, so "Int32" resolves to System.Int32.
        /// The setter selects the type's short Name, so typeof(string) selects "String". The combo
        /// items must therefore be short names of System types.
        /// </summary>
        public Type DataType { get { return Type.GetType("System." + cmb_Type.SelectedItem.ToString()); } set { cmb_Type.SelectedItem = value.Name; } }
        /// <summary>
        /// Milliseconds after applying the time-frame choice; see GetCorrectUpdateRate.
        /// </summary>
        public int UpdateRate { get { return GetCorrectUpdateRate(); } }

        public EItem PrimaryItem { get; set; }
        /// <summary>
        /// Edit-mode constructor for an existing UAItem calculation whose inputs arrive as alias
        /// strings rather than items.
        /// </summary>
        public VirtualItemProperties(UAItem item, List<string> inputs, int update_rate)
        {
            InitializeComponent();

            bDontSubscribe = false;

            // A negative rate enables the rate box and seeds it with 1000 ms. Zero disables both
            // rate controls, and a positive value is shown as milliseconds.
            if(update_rate < 0)
            {
                nup_Rate.Value = 1000;
                cmb_TimeFrameChoice.Enabled = true;
                nup_Rate.Enabled = true;
                cmb_TimeFrameChoice.Text = "Milliseconds";
            }
            else if (update_rate == 0)
            {
                cmb_TimeFrameChoice.Enabled = false;
                nup_Rate.Enabled = false;
            }
            else
            {
                cmb_TimeFrameChoice.Enabled = true;
                nup_Rate.Enabled = true;
                nup_Rate.Value = (decimal)update_rate;
                cmb_TimeFrameChoice.Text = "Milliseconds";
            }


            // Defaults to String and the fourth list entry; the data type is replaced below from
            // the edited item's properties.
            cmb_Type.SelectedItem = "String";
            listBox1.SelectedItem = listBox1.Items[3];

            InputAliases = inputs;
            // Each alias becomes a row through the string overload, which reads the server URL
            // from item itself, so _ParentServer need not be set yet.
            foreach(string input in InputAliases) { AddItemToGridView(item, input); }

            _ParentServer = item.Server as UAServer;
            _UAItemEditMode = item;
            this.Text = "Edit Calculation";
            tb_Name.Text = item.UserFriendlyName;
            cmb_Type.SelectedItem = KnownDataTypes.GetKnownDataType(item.Properties.DataType);
            DialogMode = CalculationDialogMode.EditMode;
        }
        /// <summary>
        /// Create-mode constructor for a new calculation over the given servers and items;
        /// dont_subscribe is kept in bDontSubscribe.
        /// </summary>
        public VirtualItemProperties(List<Resource> inputs, int update_rate, bool dont_subscribe = false)
        {
            InitializeComponent();

            bDontSubscribe = dont_subscribe;

            // Zero disables the rate controls, and any other value, negatives included, enables
            // them. No value is written to the rate box in this constructor.
            if (update_rate == 0)
            {
                cmb_TimeFrameChoice.Enabled = false;
                nup_Rate.Enabled = false;
            }
            else
            {
                cmb_TimeFrameChoice.Enabled = true;
                nup_Rate.Enabled = true;
            }


            cmb_Type.SelectedItem = "String";
            listBox1.SelectedItem = listBox1.Items[3];

            
            this.Text = "Create Calculation";
            bNewItem = true;
            CreateNewVirtualItem(update_rate);
            InputItems = inputs;
            if(InputItems != null)
            {
                // Enumerates a copy because AddItemToGridView appends to InputItems, which here is
                // the same list object as inputs. Servers go to the list box, and every other
                // resource is passed on as an EItem.
                foreach(Resource resource in InputItems.ToList())
                {
                if(resource is EServer)
                {
                        AddServerToListBox(resource as EServer);
                    }
                    else
                    {
                        AddItemToGridView(resource as EItem);
                    }
                }
            }

            // A null inputs was allowed through above, so it gives no single item here.
            EItem _singleItem = inputs?.FirstOrDefault() as EItem;

            // With exactly one item input, its server is connected if needed and its properties
            // are fetched so the name and type can be prefilled. Failures are swallowed, and the
            // finally block still fills both fields from whatever properties the item already had.
            // For example, an item named Pump1 yields the name "Pump1 Calculation".
            if (_singleItem != null && inputs.Count == 1)
            {
                try
                {
                    if (!_singleItem.Server.Connected)
                    {
                        _singleItem.Server.Connect();
                    }
                    _singleItem.Server.GetItemProperties(new List<EItem>() { _singleItem }, false);
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    tb_Name.Text = _singleItem.UserFriendlyName + " Calculation";
                    cmb_Type.SelectedItem = KnownDataTypes.GetKnownDataType(_singleItem.Properties.DataType);
                }
            }

            DialogMode = CalculationDialogMode.CreateMode;
        }
        /// <summary>
        /// Constructor used with a virtual server. A null vItem starts a new calculation; otherwise
        /// the existing virtual item is displayed and its own input list is adopted.
        /// </summary>
        public VirtualItemProperties(EVirtualServer server, EVirtualItem vItem, List<Resource> input_items, int iUpdateRate, bool _bDontSubscribe)
        {
            InitializeComponent();

            _virtualserver = server;
            bDontSubscribe = _bDontSubscribe;

            if(iUpdateRate == 0)
            {
                cmb_TimeFrameChoice.Enabled = false;
                nup_Rate.Enabled = false;
            }
            else
            {
                cmb_TimeFrameChoice.Enabled = true;
                nup_Rate.Enabled = true;
            }
            

            cmb_Type.SelectedItem = "String";
            listBox1.SelectedItem = listBox1.Items[3];

            if (vItem == null)
            {
                this.Text = "Create Calculation";
                bNewItem = true;
                CreateNewVirtualItem(iUpdateRate);
                InputItems = input_items;
                // Unlike the other create constructor, items go to the list box through
                // AddItemToListBox, and InputItems is enumerated directly rather than as a copy.
                foreach(Resource resource in InputItems)
                {
                    if (resource is EServer)
                    {
                        AddServerToListBox(resource as EServer);
                    }
                    else
                    {
                        AddItemToListBox(resource as EItem);
                    }
                }

                EItem _singleItem = input_items.FirstOrDefault() as EItem;

                // Same single-item prefill as the other create constructor: connect, fetch
                // properties and ignore errors, then set the name to "<item> Calculation" and take
                // the item's data type.
                if (input_items.Count == 1 && _singleItem != null)
                {
                    try
                    {
                        if(!_singleItem.Server.Connected)
                        {
                            _singleItem.Server.Connect();
                        }
                        _singleItem.Server.GetItemProperties(new List<EItem>() { _singleItem }, false);
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        tb_Name.Text = _singleItem.UserFriendlyName + " Calculation";
                        cmb_Type.SelectedItem = KnownDataTypes.GetKnownDataType(_singleItem.Properties.DataType);
                    }
                }
            }
            else
            {
                this.Text = vItem.UserFriendlyName;
                CurrentItemInForm = vItem;
                bNewItem = false;
                DisplayVirtualItem(vItem);
                InputItems = vItem.InputItems;
            }
        }
        /// <summary>
        /// Bridge-mode constructor built from an existing virtual item alone; that item's update
        /// rate and its own input list drive the form.
        /// </summary>
        public VirtualItemProperties(EVirtualItem virtual_item)
        {
            InitializeComponent();

            _virtualserver = null;
            bDontSubscribe = false;

            int iUpdateRate = virtual_item.Properties.UpdateRate;

            if(iUpdateRate == 0)
            {
                cmb_TimeFrameChoice.Enabled = false;
                nup_Rate.Enabled = false;
            }
            else
            {
                cmb_TimeFrameChoice.Enabled = true;
                nup_Rate.Enabled = true;
            }
            

            cmb_Type.SelectedItem = "String";
            listBox1.SelectedItem = listBox1.Items[3];

            this.Text = virtual_item.UserFriendlyName;
            InputItems = virtual_item.InputItems;
            DisplayVirtualItem(virtual_item);

            // Only the first input is checked. A UAItem with a formula marks the calculation as
            // taking another calculation as input.
            UAItem u = virtual_item.InputItems.FirstOrDefault() as UAItem;
            if (u != null && u.HasFormula()) { HasCalculationInputItem = true; }

            DialogMode = CalculationDialogMode.BridgeMode;
        }
        /// <summary>
        /// Bidirectional-mode constructor. The virtual item is displayed first, then the explicit
        /// input list, name and formula are applied, so they override what DisplayVirtualItem
        /// filled in.
        /// </summary>
        public VirtualItemProperties(EVirtualItem virtual_item, List<Resource> input_items, string name, string formula)
        {
            InitializeComponent();

            _virtualserver = null;
            bDontSubscribe = false;

            int iUpdateRate = virtual_item.Properties.UpdateRate;

            if (iUpdateRate == 0)
            {
                cmb_TimeFrameChoice.Enabled = false;
                nup_Rate.Enabled = false;
            }
            else
            {
                cmb_TimeFrameChoice.Enabled = true;
                nup_Rate.Enabled = true;
            }


            cmb_Type.SelectedItem = "String";
            listBox1.SelectedItem = listBox1.Items[3];

            this.Text = virtual_item.UserFriendlyName;
            InputItems = input_items;
            DisplayVirtualItem(virtual_item);

            ItemName = name;
            Expression = formula;
            PrimaryItem = virtual_item;

            // The data type comes from the virtual item's own first input when that is an EItem,
            // else from the virtual item itself, falling back to string when the chosen source has
            // none. This reads virtual_item.InputItems, not input_items.
            EItem e = virtual_item.InputItems.FirstOrDefault() as EItem;

            if (e != null)
            {
                DataType = e?.Properties.DataType == null ? typeof(string) : e.Properties.DataType;
            }
            else
            {
                DataType = virtual_item?.Properties.DataType == null ? typeof(string) : virtual_item?.Properties.DataType;
            }

            DialogMode = CalculationDialogMode.BidirectionalMode;
        }
        /// <summary>
        /// Writes the formula for the function chosen in cmb_Functions into tb_Expression, built
        /// from the values the i-prefixed properties return. Any other selection leaves the text
        /// unchanged, and Array always writes a fixed sample list of strings.
        /// </summary>
        private void DisplayExpression()
        {
            switch (cmb_Functions.SelectedItem)
            {
                case Functions.Array:
                    tb_Expression.Text = ExpertExpression.WriteArrayExpression(new object[] { "hello my name", "is \"\"bob\"\"", "", "", "I live in a car", " by myself", "this is the last element" });
                    break;

                case Functions.Random:
                    tb_Expression.Text = ExpertExpression.WriteRandomExpression(iFrom, iTo);
                    break;

                case Functions.Cosine:
                    tb_Expression.Text = FenvovoExpression.WriteCosineExpression(iFrom, iTo, iTimePeriod, iScanRate);
                    break;

                case Functions.Sine:
                    tb_Expression.Text = FenvovoExpression.WriteSineExpression(iFrom, iTo, iTimePeriod, iScanRate);
                    break;

                case Functions.Ramp:
                    // Ramp uses the step-size formula when bChangeAmount is set, otherwise the
                    // period formula.
                    if (bChangeAmount) tb_Expression.Text = FenvovoExpression.WriteRampExpressionChangeAmount(iFrom, iTo, iChangeAmount, iScanRate);
                    else tb_Expression.Text = ExpertExpression.WriteRampExpressionPeriod(iFrom, iTo, iTimePeriod, iScanRate);
                    break;

            }
        }
        /// <summary>
        /// Builds the same function formulas as literal strings. For Cosine with From 0, To 10,
        /// period 60 and scan rate 1, the result is the midpoint 5 plus the half-range 5 times the
        /// cosine of elapsed time modulo 60, floored to scan-rate steps and scaled by 2*pi/60. An
        /// unmatched selection clears the text box.
        /// </summary>
        private void DisplayExpressionOLD()
        {
            string result = "";

            switch (cmb_Functions.SelectedItem)
            {
                case Functions.Array:
                    result = "Array(\"hello my name,is \"\"bob\"\",,,I live in a car, by myself,this is the last element\",mod(time(\"total\"),7))";
                    break;

                case Functions.Random:
                    result = "Random(" + iFrom + "," + iTo + ")";
                    break;

                case Functions.Cosine:
                    result = "(" + iFrom + " + " + iTo + ") / 2 + (((" + iTo + " - " + iFrom + ") / 2) * cos((Floor((MOD(time(\"total\")," + iTimePeriod + "))/" + iScanRate + ")*" + iScanRate + ") * 2 * pi() / " + iTimePeriod + "))";
                    break;

                case Functions.Sine:
                    result = "(" + iFrom + " + " + iTo + ") / 2 + (((" + iTo + " - " + iFrom + ") / 2) * sin((Floor((MOD(time(\"total\")," + iTimePeriod + "))/" + iScanRate + ")*" + iScanRate + ") * 2 * pi() / " + iTimePeriod + "))";
                    break;

                case Functions.Ramp:
                    // With a step size, the value is From plus the step times a counter that
                    // advances each scan-rate interval and wraps after Ceiling((To-From)/step)
                    // steps. For example, From 0, To 10 and step 2 give 0, 2, 4, 6, 8, then 0
                    // again. The period form rises linearly from From toward To across each
                    // period, in scan-rate steps.
                    if (bChangeAmount) result = iFrom + "+ (" + iChangeAmount + " * MOD(Quotient(time(\"total\")," + iScanRate + "), ABS(Ceiling((" + iTo + " - " + iFrom + ") / " + iChangeAmount + "))))";
                    else result = iFrom + " + (" + iTo + " - " + iFrom + ") * (Floor(MOD(time(\"total\"), " + iTimePeriod + ") / " + iScanRate + ")*" + iScanRate + ")/" + iTimePeriod;
                    break;
            }
            tb_Expression.Text = result;
        }
        /// <summary>
        /// Converts the rate box to milliseconds by time-frame index: 1 is seconds, 2 minutes, 3
        /// hours, and anything else (including -1, no selection) milliseconds. The decimal is cast
        /// to int before multiplying, so fractions drop first: 1.5 seconds gives 1000, and 5
        /// minutes gives 5*1000*60 = 300000.
        /// </summary>
        private int GetCorrectUpdateRate()
        {
            switch (cmb_TimeFrameChoice.SelectedIndex)
            {
                case 1:
                    // Seconds
                    return (int)nup_Rate.Value * 1000;

                case 2:
                    // Minutes
                    return (int)nup_Rate.Value * 1000 * 60;

                case 3:
                    // Hours
                    return (int)nup_Rate.Value * 1000 * 60 * 60;

                default:
                    // Milliseconds
                    return (int)nup_Rate.Value;
            }
        }
        /// <summary>
        /// Opens the details section by simulating a click on btn_Details, so its Click handler
        /// runs as for a user click.
        /// </summary>
        public void ShowMore()
        {
            btn_Details.PerformClick();
        }
        /// <summary>
        /// For Ramp, sets the step's sign from the From/To order and keeps its magnitude. From
        /// above To makes the step positive, From below To makes it negative, and equal values set
        /// it to 0. For example, From 10, To 0 and step -2 give 2. Other functions and an empty
        /// selection are left alone.
        /// </summary>
        private void FromToChanged()
        {
            if (cmb_Functions.SelectedItem != null)
            {
                if ((Functions)cmb_Functions.SelectedItem == Functions.Ramp)
                {
                    if (nud_From.Value > nud_To.Value) nud_ChangeAmount.Value = Math.Abs(nud_ChangeAmount.Value);
                    else if (nud_From.Value < nud_To.Value) nud_ChangeAmount.Value = Math.Abs(nud_ChangeAmount.Value) * -1;
                    else nud_ChangeAmount.Value = 0;
                }
            }
        }
        /// <summary>
        /// Drops every identifier that an EItem already in InputItems maps to through
        /// GetCalculationIdentifier. The list is changed in place and returned. List.Remove takes
        /// only the first match, so duplicates survive unless removed earlier, as TestCalculation
        /// does with Distinct.
        /// </summary>
        private List<string> RemoveExistingItems(List<string> item_identifiers)
        {
            foreach (Resource res in InputItems)
            {
                EItem item = res as EItem;
                if (item != null)
                {
                    string name = CsvCalculationFile.GetCalculationIdentifier(item);

                    if (item_identifiers.Contains(name))
                    {
                        item_identifiers.Remove(name);
                    }
                }
            }
            return item_identifiers;
        }
        /// <summary>
        /// Creates a UAItem for each identifier not already among the inputs and appends it to
        /// InputItems, reporting progress on the optional bar. No grid rows are added here.
        /// </summary>
        private void AddInputItems(List<string> item_identifiers, CustomProgressBar progress_bar = null)
        {
            item_identifiers = RemoveExistingItems(item_identifiers);
            foreach (string item in item_identifiers)
            {
                progress_bar?.SetLabel($"Attempting to create item reference \"{item}\"...");

                ReferenceDescription res;
                // An identifier starting with ns=3;s=, in any letter case, is parsed as a full
                // node id string. Any other text, such as Tank.Level, becomes a string identifier
                // in namespace index 2. The raw text also serves as the browse and display name.
                if (item.ToLower().StartsWith("ns=3;s=")) { res = new ReferenceDescription() { NodeId = new ExpandedNodeId(item), BrowseName = new QualifiedName(item), DisplayName = new LocalizedText(item), }; }
                else { res = new ReferenceDescription() { NodeId = new ExpandedNodeId(item, 2), BrowseName = new QualifiedName(item), DisplayName = new LocalizedText(item), }; }

                // The server is looked up only once, from the first identifier, and reused for the
                // rest.
                if (_ParentServer == null)
                {
                    _ParentServer = UAServerHelper.GetUAServer(item);
                }
                InputItems.Add(new UAItem(_ParentServer, res));

                progress_bar?.SetLabel($"Finished creating item reference \"{item}\"...");
            }
        }
        /// <summary>
        /// Runs on the UI thread, re-entering through Invoke when called elsewhere. It gathers
        /// inputs, connects and reads them, then in the finally block always runs the calculation
        /// and re-enables btn_Validate, even after a logged exception.
        /// </summary>
        private void TestCalculation()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(TestCalculation));
            }
            else
            {
                CustomProgressBar progress_bar = null;
                ManualResetEvent progress_shown = null;
                try
                {
                    bool items_added = false;
                    // Only bridge and edit modes parse item references from the expression.
                    // Duplicates and identifiers already in InputItems are dropped, so only new
                    // references are created.
                    if (DialogMode == CalculationDialogMode.BridgeMode || DialogMode == CalculationDialogMode.EditMode)
                    {
                        List<string> alias_list = EVirtualItem.ReturnItemIDsFromExpression(tb_Expression.Text);
                        alias_list = alias_list.Distinct().ToList();
                        alias_list = RemoveExistingItems(alias_list);

                        items_added = alias_list.Any();
                        if (items_added)
                        {
                            // A progress dialog appears only when there are new references to
                            // create. It runs modally on its own STA thread so it keeps painting
                            // while this thread blocks on connects and reads.
                            progress_bar = new CustomProgressBar()
                            {
                                TopMost = true,
                                Text = "Setting up calculation...",
                                StatusText = "Creating item references for calculation...",
                            };
                            progress_bar.ButtonsVisible(false);
                            progress_bar.SetLocation(Location.X + (Width / 2), Location.Y + (Height / 2));
                            progress_bar.SetStyle(ProgressBarStyle.Marquee);
                                
                            progress_bar.Shown += (s, args) => progress_shown.Set();
                            System.Threading.Thread _thread = new System.Threading.Thread(() => {
                                try { progress_bar.ShowDialog(); } finally { progress_shown.Set(); }
                            });
                            _thread.SetApartmentState(System.Threading.ApartmentState.STA);
                            // The event must exist before the thread starts, since both the Shown
                            // handler and the thread's finally call Set on it. The latter releases
                            // CloseProgressBar even if the dialog never appears.
                            progress_shown = new ManualResetEvent(false);
                            _thread.Start();
                        }

                        AddInputItems(alias_list, progress_bar);
                    }

                        // Groups every EItem input by its server, each item at most once per
                        // server, so each server is connected and read in a single batch.
                        Dictionary<EServer, List<EItem>> server_item_dictionary = new Dictionary<EServer, List<EItem>>();

                        foreach (Resource res in InputItems)
                        {
                            EItem item = res as EItem;
                            if(item != null)
                            {
                                if (!server_item_dictionary.ContainsKey(item.Server))
                                {
                                    server_item_dictionary[item.Server] = new List<EItem>();
                                }
                                if (!server_item_dictionary[item.Server].Contains(item))
                                {
                                    server_item_dictionary[item.Server].Add(item);
                                }
                            }
                        }

                        foreach (var pair in server_item_dictionary)
                        {
                            progress_bar?.SetLabel($"Attempting to connect to \"{pair.Key.ProgID}\"...");

                            // A server still disconnected after Connect is skipped with a label
                            // message, and its items keep whatever values they had.
                            if (!pair.Key.Connected)
                            {
                                pair.Key.Connect();
                            }
                            if (pair.Key.Connected)
                            {
                                progress_bar?.SetLabel($"Successfully connected to \"{pair.Key.ProgID}\"...");
                                progress_bar?.SetLabel($"Attempting to reading {pair.Value.Count} item(s) from \"{pair.Key.ProgID}\"...");
                                pair.Key.ReadItems(pair.Value);
                                progress_bar?.SetLabel($"Finished reading {pair.Value.Count} item(s) from \"{pair.Key.ProgID}\"...");
                            }
                            else
                            {
                                progress_bar?.SetLabel($"Could not connect to \"{pair.Key.ProgID}\"...");
                            }
                        }

                    // Closed before the result dialog so the two don't overlap. The ref parameter
                    // nulls progress_bar, so the second call in finally does nothing.
                    CloseProgressBar(ref progress_bar, progress_shown);
                    // When references were added, the list box and grid are refreshed from
                    // InputItems on a pool thread. A copy is enumerated because AddItemToGridView
                    // marshals back through Invoke and can append to InputItems.
                    if (items_added)
                    {
                        Task.Run(() =>
                        {
                            foreach (Resource res in InputItems.ToList())
                            {
                                EServer item = res as EServer;
                                if (item != null)
                                {
                                    AddServerToListBox(item);
                                }
                                else
                                {
                                    EItem iItem = res as EItem;
                                    if (iItem != null)
                                    {
                                        AddItemToGridView(iItem);
                                    }
                                }
                            }
                        });
                    }
                }
                catch (Exception e) { LogTrace.WriteError($"An error occurred during calculation testing. Error: {e}"); }
                finally
                {
                    RunCalculation();
                    btn_Validate.Enabled = true;
                    CloseProgressBar(ref progress_bar, progress_shown);
                }
            }
        }
        /// <summary>
        /// Blocks until the dialog has been shown or its thread has ended, then closes it. When
        /// either argument is null, as whenever no dialog was started, it only clears the
        /// reference.
        /// </summary>
        private static void CloseProgressBar(ref CustomProgressBar progress_bar, ManualResetEvent progress_shown)
        {
            if (progress_bar != null && progress_shown != null)
            {
                // The dialog belongs to its own thread; it is closed once it is shown, and its
                // Close marshals to that thread.
                progress_shown.WaitOne();
                progress_bar.Close();
            }
            progress_bar = null;
        }
        /// <summary>
        /// Evaluates tb_Expression against the current values of the EItem inputs and reports the
        /// outcome in a message box: a hand icon for failures and an asterisk otherwise. Errors are
        /// caught and logged, not rethrown.
        /// </summary>
        private void RunCalculation()
        {
            try
            {
                string value_phrase = "";
                string information_phrase = "";
                bool error = false;
                bool read_successfully = false;
                // An empty expression is reported with the prompt text but error stays false, so
                // it shows with the asterisk icon.
                if (string.IsNullOrEmpty(tb_Expression.Text))
                {
                    value_phrase = "Please provide a valid expression.";
                    information_phrase = "OPC Expert error";
                }
                else
                {
                    try
                    {
                        // Keys are the calculation identifiers the expression refers to. If two
                        // inputs map to the same identifier, the later one's value is kept.
                        Dictionary<string, ItemVQT> CalculationInput = new Dictionary<string, ItemVQT>();
                        foreach (Resource res in InputItems)
                        {
                            EItem item = res as EItem;
                            if(item != null)
                            {
                                CalculationInput[CsvCalculationFile.GetCalculationIdentifier(item)] = new ItemVQT(item.Properties.Value, item.Properties.GetQuality(), item.Properties.SourceTimestamp, item.Properties.ServerTimestamp);
                            }
                        }

                        RPNCalculator calculator = new RPNCalculator(tb_Expression.Text, CalculationInput);

                        bool? result = calculator.TryCalculate(CalculationInput, DataType, out object value, out Exception exception, false);
                        // TryCalculate returns a nullable bool and only true counts as success, so
                        // both false and null report the exception's message.
                        if (result == true)
                        {
                            value_phrase = $"Value is: {value}";
                        }
                        else
                        {
                            error = true;
                            value_phrase = $"Expression failed, ensure that the datatype and expression are both correct. Error: " + exception.Message;
                        }
                    }
                    catch (Exception e)
                    {
                        error = true;
                        value_phrase = "An error occurred while running the calculation. Error: " + e.Message;
                        LogTrace.WriteError($"An error occurred while running the calculation. Error: {e}");
                    }
                }

                if (error)
                {
                    CustomMessageBox.CustomShowDialog($"{value_phrase}", "Calculation", MessageBoxButtons.OK, MessageBoxIcon.Hand, this, null, 340);
                }
                else
                {
                    CustomMessageBox.CustomShowDialog($"{value_phrase}", "Calculation", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, this, null, 340);
                }
            }
            catch (Exception error)
            {
                LogTrace.WriteError($"An error occurred when running calculation. Error: {error}");
            }
        }
        /// <summary>
        /// Adds a row for an alias string, with the string itself as Tag. For servers whose URL
        /// ends in /OpcExpert (ignoring case), the alias is split on "-&gt;": A-&gt;B gives cells
        /// A-&gt;B, the computer name, A and B. An alias without "-&gt;" fills both parts with
        /// itself. Other servers get only the alias cell. Nothing is added to InputItems and there
        /// is no duplicate check.
        /// </summary>
        private void AddItemToGridView(UAItem calculation, string item)
        {
            DataGridViewRow _newitem = new DataGridViewRow();
            if (calculation.Server.Url.ToLower().EndsWith("/OpcExpert".ToLower()))
            {
                string[] split_item = item.Split(new string[] { "->" }, StringSplitOptions.None);
                string alias_former = split_item.FirstOrDefault();
                string computer_name = calculation.Server.Computer.UserFriendlyName;
                string tag = split_item.LastOrDefault();
                _newitem.CreateCells(dgv_Items, item, computer_name, alias_former, tag);

                _newitem.Tag = item;
                dgv_Items.Rows.Add(_newitem);
                lb_HelpDragDrop.SendToBack();
            }
            else
            {
                _newitem.CreateCells(dgv_Items, item);

                _newitem.Tag = item;
                dgv_Items.Rows.Add(_newitem);
                lb_HelpDragDrop.SendToBack();
            }
        }
        /// <summary>
        /// Adds a grid row for an item and registers it in InputItems, marshalling to the UI thread
        /// first. A row is skipped if its Tag is the same item, or its first cell already equals
        /// the item's calculation identifier or browse path. That also catches rows added from
        /// alias strings.
        /// </summary>
        private void AddItemToGridView(EItem item)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    AddItemToGridView(item);
                }));
            }
            else
            {
                foreach (DataGridViewRow row in dgv_Items.Rows)
                {
                    EItem i = row.Tag as EItem;
                    if (i != null && i == item)
                    {
                        return;
                    }
                    if (row.Cells[0].Value.ToString() == CsvCalculationFile.GetCalculationIdentifier(item))
                    {
                        return;
                    }
                    if (row.Cells[0].Value.ToString() == item.BrowsePath)
                    {
                        return;
                    }
                }

                DataGridViewRow _newitem = new DataGridViewRow();
                // Cells hold the browse path, computer, server and item names; the Tag keeps the
                // item for the identity check above.
                _newitem.CreateCells(dgv_Items, item.BrowsePath, item.Server.Computer.UserFriendlyName, item.Server.UserFriendlyName, item.UserFriendlyName);

                _newitem.Tag = item;
                dgv_Items.Rows.Add(_newitem);
                lb_HelpDragDrop.SendToBack();

                // The Contains check keeps InputItems free of repeats when the item was already an
                // input but had no row.
                if (!InputItems.Contains(item))
                {
                    InputItems.Add(item);
                }
            }
        }
    }
}
