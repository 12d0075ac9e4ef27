/*
 * Drives a dialog that builds a calculation item from an expression and from function parameters.
 * Drag handlers accept three payload formats, checked in this order: a TreeNode whose Tag is a
 * Resource, a single EItem, or a List<EItem>. A dropped item is stored in an input box's Tag, its
 * checkbox is ticked, and DisplayExpression refreshes the preview. The function combo and the
 * radio and checkbox handlers enable or disable controls, so that each parameter comes either from
 * a numeric field or from a dropped item. The validation helpers parse tb_Expression, using the
 * aliases in VirtualDictionary as user-defined functions, and resolve its item references through
 * CheckForItem.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using CommonInterfaces;

namespace Resources
{
    public partial class VirtualItemProperties : Form
    {
        #region Drag and Drop
        /// <summary>
        /// Sets the cursor to No for a dragged tree node, or for a list holding at least one
        /// non-null item. A single EItem is only read here. The effect ends as Copy in every case,
        /// except when reading a single EItem throws, which returns before that.
        /// </summary>
        private void lb_TypeDescription_DragOver(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                // The node starts as an empty TreeNode, so that if GetData throws, node.Tag reads
                // as null instead of failing on a null reference.
                TreeNode node = new TreeNode();
                try
                {
                    node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception ex)
                {
                    // The null-conditional call does nothing when no exception handler has been
                    // assigned to the delegate.
                    delCheckWindowsException?.Invoke(ex, "Internal error 12100501 - OPC Expert received a drag drop event and failed.", false);
                }
                Resource r = (Resource)node.Tag;

                this.Cursor = Cursors.No;
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;
                try
                {
                    item = (EItem)(e.Data.GetData(typeof(EItem)));
                }
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function", false);
                    return;
                }

            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> listItems = null;
                try
                {
                    // The list is read by the same type-name string that GetDataPresent tested, so
                    // the format key matches the one that was found.
                    listItems = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function", false);
                }
                // The loop stops at the first non-null entry. An empty list leaves the cursor as
                // it was.
                foreach (EItem it in listItems)
                {
                    if (it != null)
                    {
                        this.Cursor = Cursors.No;
                        break;
                    }
                }
            }

            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// A drop on this label only restores the cursor that the drag-over handler changed.
        /// </summary>
        private void lb_TypeDescription_DragDrop(object sender, DragEventArgs e)
        {
            this.Cursor = Cursors.Default;
        }



        /// <summary>
        /// Read by the Load handler. CreateMode rearranges the buttons, EditMode shows only the
        /// Path column, and BridgeMode and BidirectionalMode lock the type, rate, time frame and
        /// name.
        /// </summary>
        public enum CalculationDialogMode
        {
            CreateMode,
            EditMode,
            BridgeMode,
            BidirectionalMode
        }

        /// <summary>
        /// The Load handler adds every value except Uninitialized to cmb_Functions, in declaration
        /// order. Cmb_Functions_SelectedIndexChanged has no case for Uninitialized, so that value
        /// would leave the general inputs enabled.
        /// </summary>
        public enum Functions
        {
            Uninitialized,
            Array,
            Random,
            Ramp,
            Sine,
            Cosine
        }

        /// <summary>
        /// Restores the default cursor when the pointer leaves the form, so a No or Hand cursor set
        /// during a drag does not stay.
        /// </summary>
        private void VirtualItemProperties_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }




        /// <summary>
        /// Entering the grid also resets any drag cursor that is still showing.
        /// </summary>
        private void dgv_Items_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }
        #endregion

        /// <summary>
        /// Fills the function list, centres the dialog and fits it to its minimum size, then
        /// adjusts the controls for DialogMode. Any exception silently stops the remaining setup
        /// steps.
        /// </summary>
        private void VirtualItemProperties_Load(object sender, EventArgs e)
        {
            try
            {
                // Clearing first means that reloading the form does not list each function twice.
                cmb_Functions.Items.Clear();
                cmb_Functions.Items.Add(Functions.Array);
                cmb_Functions.Items.Add(Functions.Random);
                cmb_Functions.Items.Add(Functions.Ramp);
                cmb_Functions.Items.Add(Functions.Sine);
                cmb_Functions.Items.Add(Functions.Cosine);

                SetAutoCompleteMode();

                CenterToParent();
                // Set after centring, so the dialog opens at its minimum size.
                this.Size = this.MinimumSize;
                switch (DialogMode)
                {
                    // Apply is hidden, and each remaining button moves into the next one's slot.
                    // The order matters: Details reads Validate's location before Validate moves,
                    // and Validate reads OK's location before OK moves into Apply's place.
                    case CalculationDialogMode.CreateMode:
                        btn_Apply.Enabled = true;
                        btn_Apply.Visible = false;
                        btn_Details.Location = btn_Validate.Location;
                        btn_Validate.Location = btn_ok.Location;
                        btn_ok.Location = btn_Apply.Location;
                        break;
                    case CalculationDialogMode.EditMode:
                        // Every grid column except the one named Path is hidden, so the path
                        // column then fills the width.
                        EditCalculationItemMode = true;
                        for (int i = 0; i < dgv_Items.Columns.Count; i++)
                        {
                            if (dgv_Items.Columns[i].Name != "Path") //would prefer to use the readonly properties but they do not save
                            {
                                dgv_Items.Columns[i].Visible = false;
                            }
                        }
                        //Rather than manually setting widths, we fill the gap to keep the presentation consistent
                        dgv_Items.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                        break;
                    case CalculationDialogMode.BridgeMode:
                        cmb_Type.Enabled = false;
                        nup_Rate.Enabled = false;
                        cmb_TimeFrameChoice.Enabled = false;
                        tb_Name.Enabled = false;
                        break;
                    case CalculationDialogMode.BidirectionalMode:
                        cmb_Type.Enabled = false;
                        nup_Rate.Enabled = false;
                        cmb_TimeFrameChoice.Enabled = false;
                        tb_Name.Enabled = false;
                        break;
                }

            }
            catch (Exception) { }
        }


        /// <summary>
        /// Appends a reference to the current row's resource at the end of the expression and
        /// switches to calculate mode. An HDAItem is written as its quoted alias, followed by the
        /// aggregate, the timespan in milliseconds and the end offset in milliseconds. For example,
        /// a one-minute timespan with a zero offset gives ...,60000,0). Any other resource is
        /// written as Alias("Timestamp","&lt;alias&gt;").
        /// </summary>
        private void TSMI_ItemTimestamp_Click(object sender, EventArgs e)
        {
            Resource r = dgv_Items.CurrentRow.Tag as Resource;
            if (r is HDAItem)
            {
                tb_Expression.Text += ("\"" + r.Alias + "\"(\"" + (r as HDAItem).CalculatedAggregate.ToString() + "\"," + ((r as HDAItem).CalculatedTimespan.TotalMilliseconds).ToString() + "," + ((r as HDAItem).CalculatedEndAt.TotalMilliseconds).ToString() + ")");
            }
            else
            {
                tb_Expression.Text += "Alias(\"Timestamp\",\"" + r.Alias + "\")";
            }
            tb_Expression.Focus();
            // Count() is LINQ over the string's characters, so this puts the caret after the newly
            // appended text.
            tb_Expression.Select(tb_Expression.Text.Count(), 0);
            rbtn_DoCalculate.Checked = true;

        }

        private void nud_TimePeriod_ValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Accepts only writable items that are not virtual. An EVirtualItem, or an item whose
        /// Properties.Writeable is false, gets the No cursor and no drop effect. For a list,
        /// exactly one entry allows Copy, and that entry is not checked for writability.
        /// </summary>
        private void Tb_FromInput_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode node = new TreeNode();
                try
                {
                    node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception) { }
                // A tree node whose Tag is not an EItem leaves the cursor and the effect
                // unchanged.
                Resource r = (Resource)node.Tag;
                if (r is EItem)
                {
                    if (r is EVirtualItem || !(r as EItem).Properties.Writeable)
                    {
                        this.Cursor = Cursors.No;
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        this.Cursor = Cursors.Hand;
                        e.Effect = DragDropEffects.Copy;
                    }
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;
                try
                {
                    item = (EItem)(e.Data.GetData(typeof(EItem)));
                }
                catch (Exception) { }
                if (item is EVirtualItem || !item.Properties.Writeable)
                {
                    this.Cursor = Cursors.No;
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    this.Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }

            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> listItems = null;
                try
                {
                    listItems = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception) { }
                if (listItems.Count == 1)
                {
                    e.Effect = DragDropEffects.Copy;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// Checked means that From is taken from the dropped item, so the numeric From field is
        /// disabled. Unchecking shows the placeholder text again and re-enables the number;
        /// tb_FromInput.Tag is left as it was. Unlike the other input checkboxes, this handler also
        /// refreshes the expression.
        /// </summary>
        private void Cb_FromInput_CheckedChanged(object sender, EventArgs e)
        {
            DisplayExpression();
            if (cb_FromInput.Checked)
                nud_From.Enabled = false;
            else
            {
                tb_FromInput.Text = "<Drag Item here>";
                nud_From.Enabled = true;
            }

        }

        /// <summary>
        /// Binds a dropped item to the From parameter: its UserFriendlyName is shown, the item goes
        /// into tb_FromInput.Tag, and the checkbox is ticked. Ticking the checkbox runs its
        /// handler, which disables nud_From.
        /// </summary>
        private void Tb_FromInput_DragDrop(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode node = new TreeNode();
                try
                {
                    node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception) { }
                Resource r = (Resource)node.Tag;
                List<EItem> items = new List<EItem>();
                if (r is EItem)
                {
                    EItem item = r as EItem;
                    tb_FromInput.Text = item.UserFriendlyName;
                    tb_FromInput.Tag = item;
                    cb_FromInput.Checked = true;
                    cb_FromInput.Enabled = true;
                }

            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;
                try
                {
                    item = (EItem)(e.Data.GetData(typeof(EItem)));
                }
                catch (Exception) { }

                tb_FromInput.Text = item.UserFriendlyName;
                tb_FromInput.Tag = item;
                cb_FromInput.Checked = true;
                cb_FromInput.Enabled = true;
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> listItems = null;
                try
                {
                    listItems = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception) { }
                // A list with any count other than one changes nothing here, apart from the cursor
                // reset and the expression refresh below.
                if (listItems.Count == 1)
                {
                    EItem iFrom = listItems[0];
                    tb_FromInput.Text = iFrom.UserFriendlyName;
                    tb_FromInput.Tag = iFrom;
                    cb_FromInput.Checked = true;
                    cb_FromInput.Enabled = true;
                }
            }
            this.Cursor = Cursors.Default;
            DisplayExpression();
        }

        /// <summary>
        /// Works like the From drop, but also adds each bound item to InputItems. This is the only
        /// input box whose drop handler does so.
        /// </summary>
        private void Tb_ToInput_DragDrop(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode node = new TreeNode();
                try
                {
                    node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception) { }
                Resource r = (Resource)node.Tag;
                List<EItem> items = new List<EItem>();
                if (r is EItem)
                {
                    EItem item = r as EItem;
                    tb_ToInput.Text = item.UserFriendlyName;
                    tb_ToInput.Tag = item;
                    cb_ToInput.Checked = true;
                    cb_ToInput.Enabled = true;
                    // Each successful drop adds to InputItems, whichever of the three payload
                    // formats it came from.
                    InputItems.Add(item);
                }

            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;
                try
                {
                    item = (EItem)(e.Data.GetData(typeof(EItem)));
                }
                catch (Exception) { }

                tb_ToInput.Text = item.UserFriendlyName;
                tb_ToInput.Tag = item;
                cb_ToInput.Checked = true;
                cb_ToInput.Enabled = true;
                InputItems.Add(item);
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> listItems = null;
                try
                {
                    listItems = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception) { }
                if (listItems.Count == 1)
                {
                    EItem iTo = listItems[0];
                    tb_ToInput.Text = iTo.UserFriendlyName;
                    tb_ToInput.Tag = iTo;
                    cb_ToInput.Checked = true;
                    cb_ToInput.Enabled = true;
                    InputItems.Add(iTo);
                }
            }
            this.Cursor = Cursors.Default;
            DisplayExpression();
        }

        /// <summary>
        /// Binds a dropped item to the scan-rate parameter in the same way, keeping the item in
        /// tb_ScanInput.Tag.
        /// </summary>
        private void Tb_ScanInput_DragDrop(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode node = new TreeNode();
                try
                {
                    node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception) { }
                Resource r = (Resource)node.Tag;
                List<EItem> items = new List<EItem>();
                if (r is EItem)
                {
                    EItem item = r as EItem;
                    tb_ScanInput.Text = item.UserFriendlyName;
                    tb_ScanInput.Tag = item;
                    cb_ScanInput.Checked = true;
                    cb_ScanInput.Enabled = true;
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;
                try
                {
                    item = (EItem)(e.Data.GetData(typeof(EItem)));
                }
                catch (Exception) { }
                tb_ScanInput.Text = item.UserFriendlyName;
                tb_ScanInput.Tag = item;
                cb_ScanInput.Checked = true;
                cb_ScanInput.Enabled = true;
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> listItems = null;
                try
                {
                    listItems = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception) { }
                if (listItems.Count == 1)
                {
                    EItem iScan = listItems[0];
                    tb_ScanInput.Text = iScan.UserFriendlyName;
                    tb_ScanInput.Tag = iScan;
                    cb_ScanInput.Checked = true;
                    cb_ScanInput.Enabled = true;
                }
            }
            this.Cursor = Cursors.Default;
            DisplayExpression();
        }

        /// <summary>
        /// Binds a dropped item to the change-amount parameter, keeping it in tb_ChangeInput.Tag.
        /// </summary>
        private void Tb_ChangeInput_DragDrop(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode node = new TreeNode();
                try
                {
                    node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception) { }
                Resource r = (Resource)node.Tag;
                List<EItem> items = new List<EItem>();
                if (r is EItem)
                {
                    EItem item = r as EItem;
                    tb_ChangeInput.Text = item.UserFriendlyName;
                    tb_ChangeInput.Tag = item;
                    cb_ChangeInput.Checked = true;
                    cb_ChangeInput.Enabled = true;
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;
                try
                {
                    item = (EItem)(e.Data.GetData(typeof(EItem)));
                }
                catch (Exception) { }
                tb_ChangeInput.Text = item.UserFriendlyName;
                tb_ChangeInput.Tag = item;
                cb_ChangeInput.Checked = true;
                cb_ChangeInput.Enabled = true;
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> listItems = null;
                try
                {
                    listItems = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception) { }
                if (listItems.Count == 1)
                {
                    EItem iChange = listItems[0];
                    tb_ChangeInput.Text = iChange.UserFriendlyName;
                    tb_ChangeInput.Tag = iChange;
                    cb_ChangeInput.Checked = true;
                    cb_ChangeInput.Enabled = true;
                }
            }
            this.Cursor = Cursors.Default;
            DisplayExpression();
        }

        /// <summary>
        /// Binds a dropped item to the time-period parameter. The checkbox is enabled before it is
        /// ticked.
        /// </summary>
        private void Tb_TimeInput_DragDrop(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode node = new TreeNode();
                try
                {
                    node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception) { }
                Resource r = (Resource)node.Tag;
                List<EItem> items = new List<EItem>();
                if (r is EItem)
                {
                    EItem item = r as EItem;
                    tb_TimeInput.Text = item.UserFriendlyName;
                    tb_TimeInput.Tag = item;
                    cb_TimeInput.Enabled = true;
                    cb_TimeInput.Checked = true;
                }
            }
            else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
            {
                EItem item = null;
                try
                {
                    item = (EItem)(e.Data.GetData(typeof(EItem)));
                }
                catch (Exception) { }
                tb_TimeInput.Text = item.UserFriendlyName;
                tb_TimeInput.Tag = item;
                cb_TimeInput.Enabled = true;
                cb_TimeInput.Checked = true;
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> listItems = null;
                try
                {
                    listItems = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception) { }
                if (listItems.Count == 1)
                {
                    EItem iChange = listItems[0];
                    tb_TimeInput.Text = iChange.UserFriendlyName;
                    tb_TimeInput.Tag = iChange;
                    cb_TimeInput.Enabled = true;
                    cb_TimeInput.Checked = true;
                }
            }
            this.Cursor = Cursors.Default;
            DisplayExpression();
        }

        /// <summary>
        /// Switches the To parameter between a dropped item (checked, with the number disabled) and
        /// the numeric field (unchecked, with the placeholder restored). The expression is not
        /// refreshed here.
        /// </summary>
        private void Cb_ToInput_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_ToInput.Checked)
                nud_To.Enabled = false;
            else
            {
                tb_ToInput.Text = "<Drag Item here>";
                nud_To.Enabled = true;
            }
        }

        /// <summary>
        /// Switches the scan rate between a dropped item and nud_ScanRate in the same way.
        /// </summary>
        private void Cb_ScanInput_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_ScanInput.Checked)
                nud_ScanRate.Enabled = false;
            else
            {
                tb_ScanInput.Text = "<Drag Item here>";
                nud_ScanRate.Enabled = true;
            }
        }

        /// <summary>
        /// Switches the change amount between a dropped item and nud_ChangeAmount.
        /// </summary>
        private void Cb_ChangeInput_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_ChangeInput.Checked)
                nud_ChangeAmount.Enabled = false;
            else
            {
                tb_ChangeInput.Text = "<Drag Item here>";
                nud_ChangeAmount.Enabled = true;
            }
        }

        /// <summary>
        /// Switches the time period between a dropped item and nud_TimePeriod.
        /// </summary>
        private void Cb_TimeInput_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_TimeInput.Checked)
                nud_TimePeriod.Enabled = false;
            else
            {
                tb_TimeInput.Text = "<Drag Item here>";
                nud_TimePeriod.Enabled = true;
            }
        }

        private void Nud_From_ValueChanged(object sender, EventArgs e)
        {
            // FromToChanged runs only while nud_From has focus, so values set from code skip it.
            // The preview is always refreshed.
            if (nud_From.Focused)
                FromToChanged();
            DisplayExpression();
        }

        private void Nud_To_ValueChanged(object sender, EventArgs e)
        {
            if (nud_From.Focused)
                FromToChanged();
            DisplayExpression();
        }

        private void Nud_ScanRate_ValueChanged(object sender, EventArgs e)
        {
            DisplayExpression();
        }

        /// <summary>
        /// Keeps the sign of the change amount in line with the direction from From to To. For
        /// example, with From 10, To 0 and a change of 2, the message is shown and the value
        /// becomes -2. Setting the value raises this handler again, but -2 passes both tests, so it
        /// does not loop. When To equals From, either sign is accepted.
        /// </summary>
        private void Nud_ChangeAmount_ValueChanged(object sender, EventArgs e)
        {
            if (nud_ChangeAmount.Value > 0 && nud_To.Value < nud_From.Value)
            {
                //negative
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Change amount must be negative when \"To\" is less than \"From\"");
                nud_ChangeAmount.Value = Math.Abs(nud_ChangeAmount.Value) * -1;
            }
            else if (nud_ChangeAmount.Value < 0 && nud_To.Value > nud_From.Value)
            {
                //positive

                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Change amount must be positive when \"To\" is greater than \"From\"");
                nud_ChangeAmount.Value = Math.Abs(nud_ChangeAmount.Value);
            }
            DisplayExpression();
        }

        private void Nud_TimePeriod_ValueChanged(object sender, EventArgs e)
        {
            DisplayExpression();
        }

        /// <summary>
        /// Each radio's numeric field and checkbox follow that radio's state. Both radios are read,
        /// so the result is the same whichever radio raised the event.
        /// </summary>
        private void Rbtn_ChangeAmount_CheckedChanged(object sender, EventArgs e)
        {
            nud_ChangeAmount.Enabled = rbtn_ChangeAmount.Checked;
            nud_TimePeriod.Enabled = rbtn_TimePeriod.Checked;

            cb_TimeInput.Enabled = rbtn_TimePeriod.Checked;
            cb_ChangeInput.Enabled = rbtn_ChangeAmount.Checked;

            DisplayExpression();


        }

        /// <summary>
        /// First re-enables the From, To and scan inputs and every input box, then applies the
        /// selected function. Array disables every parameter. Random keeps only From, To and scan.
        /// Ramp enables both rate modes and selects change amount. Sine and Cosine allow only the
        /// time period.
        /// </summary>
        private void Cmb_Functions_SelectedIndexChanged(object sender, EventArgs e)
        {
            nud_From.Enabled = true;
            nud_To.Enabled = true;
            nud_ScanRate.Enabled = true;
            cb_FromInput.Enabled = true;
            cb_ToInput.Enabled = true;
            cb_ScanInput.Enabled = true;
            tb_FromInput.Enabled = true;
            tb_ToInput.Enabled = true;
            tb_ScanInput.Enabled = true;
            tb_ChangeInput.Enabled = true;
            tb_TimeInput.Enabled = true;
            // SelectedItem is the boxed Functions value added in Load. A null selection matches no
            // case, so the general inputs stay enabled.
            switch (cmb_Functions.SelectedItem)
            {
                case Functions.Array:
                    rbtn_TimePeriod.Enabled = false;
                    rbtn_ChangeAmount.Enabled = false;
                    nud_ChangeAmount.Enabled = false;
                    nud_TimePeriod.Enabled = false;
                    cb_TimeInput.Enabled = false;
                    cb_ChangeInput.Enabled = false;
                    tb_ChangeInput.Enabled = false;
                    tb_TimeInput.Enabled = false;
                    nud_From.Enabled = false;
                    nud_To.Enabled = false;
                    nud_ScanRate.Enabled = false;
                    cb_FromInput.Enabled = false;
                    cb_ToInput.Enabled = false;
                    cb_ScanInput.Enabled = false;
                    tb_FromInput.Enabled = false;
                    tb_ToInput.Enabled = false;
                    tb_ScanInput.Enabled = false;
                    tb_ChangeInput.Enabled = false;
                    tb_TimeInput.Enabled = false;
                    break;
                case Functions.Random:
                    rbtn_TimePeriod.Enabled = false;
                    rbtn_ChangeAmount.Enabled = false;
                    nud_ChangeAmount.Enabled = false;
                    nud_TimePeriod.Enabled = false;
                    cb_TimeInput.Enabled = false;
                    cb_ChangeInput.Enabled = false;
                    tb_ChangeInput.Enabled = false;
                    tb_TimeInput.Enabled = false;

                    break;
                case Functions.Ramp:
                    rbtn_TimePeriod.Enabled = true;
                    rbtn_ChangeAmount.Enabled = true;
                    nud_ChangeAmount.Enabled = true;
                    nud_TimePeriod.Enabled = true;
                    cb_TimeInput.Enabled = true;
                    cb_ChangeInput.Enabled = true;
                    tb_ChangeInput.Enabled = true;
                    tb_TimeInput.Enabled = true;
                    // Ramp starts in change-amount mode. Sine and Cosine force time-period mode
                    // instead, because their change-amount radio is disabled.
                    rbtn_ChangeAmount.Checked = true;
                    break;
                case Functions.Sine:
                    rbtn_TimePeriod.Enabled = true;
                    rbtn_ChangeAmount.Enabled = false;
                    nud_ChangeAmount.Enabled = false;
                    nud_TimePeriod.Enabled = true;
                    rbtn_TimePeriod.Checked = true;
                    cb_TimeInput.Enabled = true;
                    cb_ChangeInput.Enabled = false;
                    tb_ChangeInput.Enabled = false;
                    tb_TimeInput.Enabled = true;
                    break;
                case Functions.Cosine:
                    rbtn_TimePeriod.Enabled = true;
                    rbtn_ChangeAmount.Enabled = false;
                    nud_ChangeAmount.Enabled = false;
                    nud_TimePeriod.Enabled = true;
                    rbtn_TimePeriod.Checked = true;
                    cb_TimeInput.Enabled = true;
                    cb_ChangeInput.Enabled = false;
                    tb_ChangeInput.Enabled = false;
                    tb_TimeInput.Enabled = true;
                    break;
            }
            DisplayExpression();

        }


        private void dgv_Items_MouseDown(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Clicking the help label moves the keyboard focus and caret into the expression box.
        /// </summary>
        private void lb_HelpEquation_Click(object sender, EventArgs e)
        {
            tb_Expression.Select();
            tb_Expression.Focus();
        }

        /// <summary>
        /// Return and Tab are swallowed, so neither is typed into the expression. Return also
        /// submits the dialog through btn_ok_Click.
        /// </summary>
        private void tb_Expression_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.Equals(Keys.Return) || e.KeyCode.Equals(Keys.Tab))
            {
                e.SuppressKeyPress = true;
                if (e.KeyCode.Equals(Keys.Return))
                    btn_ok_Click(sender, e);
            }
        }

        /// <summary>
        /// In the second list, Return acts like a double-click, and Left or Backspace moves focus
        /// back to listBox1.
        /// </summary>
        private void listBox2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                listBox2_DoubleClick(sender, e);
            else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Back)
            {
                listBox1.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// In the first list, Return or Right runs the click handler and then moves focus into
        /// listBox2. The order means the second list is filled before it gets focus.
        /// </summary>
        private void listBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Right)
            {
                listBox1_Click(sender, e);
                listBox2.Focus();
                e.Handled = true;
            }
        }

        #region Validation

        /// <summary>
        /// Fails when the trimmed name is empty, showing a message and focusing the name box. An
        /// empty expression on its own passes the first check and goes on to parsing. Parsing is
        /// done by EVirtualItem.ReturnItemIDsFromExpression, and the returned IDs are discarded:
        /// any exception counts as a formula error. apply_success is set to false on failure and is
        /// not set on success.
        /// </summary>
        private bool NameValidationCheck()
        {
            if (tb_Name.Text.Trim() == "" || tb_Expression.Text.Trim() == "")
            {
                if (tb_Name.Text.Trim() == "")
                {
                    CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Calculation Item name cannot be empty. Please provide a name for this Calculation Item.", "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Error, null, null, 340);
                    tb_Name.Focus();
                    apply_success = false;
                    return false;
                }
            }
            try
            {
                List<string> test = EVirtualItem.ReturnItemIDsFromExpression(tb_Expression.Text);
            }
            catch
            {
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("There is a problem with the formula please review the format.", "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Error, null, null, 340);
                tb_Expression.Focus();
                apply_success = false;
                return false;
            }
            return true;
        }
        private CommonInterfaces.Modals.CustomProgressBar CreateProgressBar(out System.Threading.Thread thread)
        {
            // Under Mono every window shares one X connection: a second thread's message loop takes the events this
            // thread waits for while a list scrolls (the main window's messages), and both hang. There the work runs
            // without a progress window.
            thread = null;
            // The thread out-parameter is null on this path as well, so callers can pass the null
            // progress bar to CloseProgressBar, where it is ignored.
            if (Type.GetType("Mono.Runtime") != null) return null;
            CommonInterfaces.Modals.CustomProgressBar progress_bar = new CommonInterfaces.Modals.CustomProgressBar();

            progress_bar.StatusText = "Creating Calculation Item...";
            progress_bar.ButtonsVisible(false);
            progress_bar.Text = "Creating Calculation Item...";
            // SetLocation receives the centre of this form. For example, a form at X 100 that is
            // 600 wide gives X 400.
            progress_bar.SetLocation(this.Location.X + (this.Width / 2), this.Location.Y + (this.Height / 2));
            progress_bar.SetStyle(System.Windows.Forms.ProgressBarStyle.Marquee);
            progress_bar.SetLabel($"Attempting to create calculation item \"{ItemName}\"...");

            // The progress window is made topmost and this form stops being topmost, so the
            // progress window is shown above the dialog.
            progress_bar.TopMost = true;
            this.TopMost = false;

            // ShowDialog runs its own message loop on a separate single-threaded apartment thread,
            // as Windows Forms requires, so this form's thread can continue with the creation
            // work.
            thread = new System.Threading.Thread(() =>
            {
                progress_bar?.ShowDialog();
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            return progress_bar;
        }
        /// <summary>
        /// Pairs with CreateProgressBar. It waits, polling every 100 ms, until the dialog's handle
        /// exists, since the other thread may not have shown it yet, and then closes it.
        /// </summary>
        private void CloseProgressBar(CommonInterfaces.Modals.CustomProgressBar progress_bar)
        {
            if (progress_bar != null)
            {
                progress_bar.SetMax();
                while (!progress_bar.IsHandleCreated)
                {
                    System.Threading.Thread.Sleep(100);
                }
                progress_bar.Close();
            }
        }
        /// <summary>
        /// Returns the distinct resources referenced by the expression, in the order they first
        /// appear. Only Variable and timestamp comparison tokens are looked up through
        /// CheckForItem, and unresolved tokens are skipped. A parse error is logged and whatever
        /// has been collected is returned, which is an empty list if parsing itself failed.
        /// </summary>
        private List<Resource> GetListToCreate()
        {
            List<Resource> result = new List<Resource>();
            try
            {
                RpnParser.ITokeniser tokeniser = new RpnParser.MathParser();
                List<string> udfunctions = new List<string>();
                // The aliases of every virtual resource are passed to the parser as user-defined
                // functions, so the parser recognises references to them.
                foreach (Resource r in VirtualDictionary.Values.ToList())
                {
                    udfunctions.Add(r.Alias);
                }
                List<RpnParser.RpnElement> eq = RpnParser.Parser.ParseExpression(tokeniser, tb_Expression.Text, udfunctions);
                foreach (RpnParser.RpnElement element in eq)
                {
                    Resource r = null;
                    if (element.ElementType == RpnParser.ElementType.TimestampGreaterThan ||
                        element.ElementType == RpnParser.ElementType.TimestampLessThan ||
                        element.ElementType == RpnParser.ElementType.Variable)
                    {
                        r = CheckForItem(element);
                    }
                    else
                    {
                        continue;
                    }

                    if (r == null)
                    {
                        continue;
                    }
                    else
                    {
                        // Contains stops a resource that is referenced several times from being
                        // added more than once.
                        if (!result.Contains(r))
                        {
                            result.Add(r);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError(ex);
            }
            return result;
        }
        /// <summary>
        /// Parses the expression the same way, but returns the token list and appends each resolved
        /// resource to the ListToCreate field. There is no duplicate check, and each call appends
        /// again. An exception is swallowed: eq is then either the empty list or the already parsed
        /// tokens.
        /// </summary>
        private List<RpnParser.RpnElement> GetCalculationTokens()
        {
            List<RpnParser.RpnElement> eq = new List<RpnParser.RpnElement>();
            try
            {
                RpnParser.ITokeniser tokeniser = new RpnParser.MathParser();
                List<string> udfunctions = new List<string>();
                foreach (Resource r in VirtualDictionary.Values.ToList())
                {
                    udfunctions.Add(r.Alias);
                }
                eq = RpnParser.Parser.ParseExpression(tokeniser, tb_Expression.Text, udfunctions);
                foreach (RpnParser.RpnElement element in eq)
                {

                    if (element.ElementType == RpnParser.ElementType.TimestampGreaterThan)
                    {

                        Resource r = CheckForItem(element);
                        if (r != null)
                            ListToCreate.Add(r);
                    }
                    else if (element.ElementType == RpnParser.ElementType.TimestampLessThan)
                    {

                        Resource r = CheckForItem(element);
                        if (r != null)
                            ListToCreate.Add(r);
                    }
                    else if (element.ElementType == RpnParser.ElementType.Variable)
                    {
                        Resource r = CheckForItem(element);
                        if (r != null)
                            ListToCreate.Add(r);
                    }

                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
            return eq;

        }
        /// <summary>
        /// Converts nup_Rate into milliseconds using the time-frame index. Index 0 returns the
        /// value unchanged, 1 treats it as seconds, 2 as minutes and 3 as hours. For example, 5
        /// with index 2 gives TimeSpan(0,0,5,0,0), which is 300000. Any other index, including -1
        /// for no selection, returns the raw value.
        /// </summary>
        private int GetUpdateRate()
        {
            int value = (int)nup_Rate.Value;
            switch (cmb_TimeFrameChoice.SelectedIndex)
            {
                case 0:
                    break;
                case 1:
                    {
                        return (int)(new TimeSpan(0, 0, 0, value, 0)).TotalMilliseconds;
                    }

                case 2:
                    {
                        return (int)(new TimeSpan(0, 0, value, 0, 0)).TotalMilliseconds;
                    }

                case 3:
                    {
                        return (int)(new TimeSpan(0, value, 0, 0, 0)).TotalMilliseconds;
                    }

            }
            return value;
        }
        #endregion
    }
}
