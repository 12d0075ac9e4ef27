using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonInterfaces;
using CommonInterfaces.Modals;
using RpnParser;
using Resources.InterProcess;
using Nevron.Chart.WinForm;
using static CommonInterfaces.Interfaces;

namespace Resources
{
    public partial class VirtualItemProperties : Form
    {
        private void UpdateVirtualItem(List<Resource> Items, List<RpnElement> tokens)
        {
            if (CurrentItemInForm.Subscription!= null)
            {
                CurrentItemInForm.Subscription.RemoveItems(new List<EItem>() { (EItem)CurrentItemInForm });
            }
            //The items have to be clones of the items, otherwise when the alias is change - it will also change the alias'
            //of the grid virtual items. This causes some nasty side effects
            List<Resource> DeepCopyOfInputs = new List<Resource>(Items.Count);
            foreach (Resource res in Items)
            {
                if (res is EItem)
                {
                    if (res is HDAItem)
                    {
                        Opc.Hda.BrowseElement be = new Opc.Hda.BrowseElement();
                        be.Name = res.UserFriendlyName;
                        be.ItemName = res.BrowsePath;
                        DeepCopyOfInputs.Add(new HDAItem(res.Parent, be));
                    }
                    else DeepCopyOfInputs.Add((res as EItem).DeepCopy() as Resource);
                }
                else DeepCopyOfInputs.Add(res);
            }

            //Why? Because DeepCopy may have destroyed the link back to the owner, this is an optimisation and a legacy of EItem.tag.
            foreach (Resource res in DeepCopyOfInputs)
            {
                if (res is EItem)
                    res.Tag = CurrentItemInForm;
            }
            CurrentItemInForm.InputItems = DeepCopyOfInputs;


            Type dataType = KnownDataTypes.ConvertToType(cmb_Type.SelectedItem.ToString());
            if (dataType == null)
            {
                Debugging.LogTrace.WriteError("There is a problem this should not be null ever!");
            }
            else
            {
                CurrentItemInForm.Properties.DataType = dataType;
            }
            CurrentItemInForm.bCheckQuality = rbtn_DoNotCalculate.Checked;
            CurrentItemInForm.UpdateName(tb_Name.Text, tb_Name.Text);
            if (CurrentItemInForm._Calc != null)
            {
                CurrentItemInForm._Calc.Tokens = tokens;
            }
            CurrentItemInForm.bErrorSent = false;
            CurrentItemInForm.OriginalExpression = tb_Expression.Text;
            if (cb_OutputItem.Checked && tb_OutputItem.Tag != null)
            {
                CurrentItemInForm.DestinationItem = (tb_OutputItem.Tag as EItem).DeepCopy() as EItem;
                CurrentItemInForm.DestinationItem.Tag = CurrentItemInForm;
                if (CurrentItemInForm.InputItems.Count() == 1)
                {
                }
            }
            else CurrentItemInForm.DestinationItem = null;
            CurrentItemInForm.ItemType = CurrentItemInForm.GetExpressionType();
            CurrentItemInForm.bSetFirstValue = cb_SetInitialValue.Checked;
            CurrentItemInForm.StartValue = tb_SetInitialValue.Text;

            int rate = (int)nup_Rate.Value;
            switch (cmb_TimeFrameChoice.SelectedIndex)
            {
                case 0:
                    break;

                case 1:
                    rate = (int)TimeSpan.FromSeconds(rate).TotalMilliseconds;
                    break;

                case 2:
                    rate = (int)TimeSpan.FromMinutes(rate).TotalMilliseconds;
                    break;

                case 3:
                    rate = (int)TimeSpan.FromHours(rate).TotalMilliseconds;
                    break;

            }
            CurrentItemInForm.Properties.UpdateRate = rate;
            if (!bDontSubscribe)
            {
                //This can be null when the properties have been passed into a vitual item property.
                //Virtual item factory cannot subscribe to an item as the subscription module is not part of it.
                //We need to use a delegate in VirtualItem factory to invoke this call.
                delSubscribeItem?.Invoke(CurrentItemInForm);
            }
        }




        #region Treeview Drag Drop

        private void dgv_Items_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode tn = new TreeNode();
                try
                {
                    tn = (TreeNode)(e.Data.GetData(typeof(TreeNode)));
                }
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "Internal error 12100501 - OPC Expert received a drag drop event and failed.", false);
                }
                Resource res = (Resource)tn.Tag;


                List<EItem> items = new List<EItem>();
                if (res is EItem)
                {
                    AddItemToGridView(res as EItem);
                }
                else if (res is EBranch)
                {
                    if (res.HasItems && delGrabAllTreeChildItems != null)
                    {
                        delGrabAllTreeChildItems(((res as EBranch).Tag as Nodes).tnLeftTree, ref items);
                        foreach (EItem item in items)
                        {
                            AddItemToGridView(item);
                        }
                    }
                }
                else if (res is EServer)
                {
                    AddServerToListBox(res as EServer);
                }
                else if (res is EComputer)
                {
                    AddComputerToListBox(res as EComputer);
                }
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
                if (item is EVirtualItem)
                {
                    //do nothing
                }
                else
                {
                    AddItemToGridView(item);
                }
                Cursor = Cursors.Default;
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> items = null;
                try
                {
                    items = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function", false);
                }
                foreach (EItem GridItem in items)
                {
                    if (GridItem != null)
                    {
                        if (GridItem is EVirtualItem)
                        {
                            //do nothing
                        }
                        else
                        {
                            AddItemToGridView(GridItem);
                        }
                    }
                }
            }
            Cursor = Cursors.Default;
        }
        private void dgv_Items_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode tn = new TreeNode();
                try
                {
                    tn = (TreeNode)(e.Data.GetData(typeof(TreeNode)));
                }
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "Internal error 12100501 - OPC Expert received a drag drop event and failed.", false);
                }
                Resource res = (Resource)tn.Tag;
                if (res is EItem)
                {
                    if (res is EVirtualItem)
                    {
                        Cursor = Cursors.No;
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        Cursor = Cursors.Hand;
                        e.Effect = DragDropEffects.Copy;
                    }
                }
                else if (res is EBranch || res is EServer || res is EComputer)
                {
                    Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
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


                if (item is EVirtualItem)
                {
                    Cursor = Cursors.No;
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                e.Effect = DragDropEffects.None;
                List<EItem> items = null;
                try
                {
                    items = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function", false);
                }
                foreach (EItem GridItem in items)
                {

                    if (GridItem != null)
                    {
                        if (GridItem is EVirtualItem)
                        {
                            Cursor = Cursors.No;
                        }
                        else
                        {
                            Cursor = Cursors.Hand;
                            e.Effect = DragDropEffects.Copy;
                        }
                    }
                }
            }
        }
        private void tb_OutputItem_DragOver(object sender, DragEventArgs e)
        {
            if(e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode tn = new TreeNode();
                try
                {
                    tn = (TreeNode)(e.Data.GetData(typeof(TreeNode)));
                }
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "Internal error 12100501 - OPC Expert received a drag drop event and failed.", false);
                }
                Resource res = (Resource)tn.Tag;
                if (res is EItem)
                {
                    if (res is EVirtualItem)
                    {
                        Cursor = Cursors.No;
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        Cursor = Cursors.Hand;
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
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function", false);
                }
                if (item is EVirtualItem)
                {
                    Cursor = Cursors.No;
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> items = null;
                try
                {
                    items = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function", false);
                }
                if (items.Count == 1)
                {
                    Cursor = Cursors.Hand;
                    e.Effect = DragDropEffects.Copy;
                }
                else
                {
                    Cursor = Cursors.No;
                    e.Effect = DragDropEffects.None;
                }
            }
        }
        private void tb_OutputItem_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode tn = new TreeNode();
                try
                {
                    tn = (TreeNode)(e.Data.GetData(typeof(TreeNode)));
                }
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "Internal error 12100501 - OPC Expert received a drag drop event and failed.", false);
                }
                Resource res = (Resource)tn.Tag;


                List<EItem> items = new List<EItem>();
                if (res is EItem)
                {
                    //The Datagridview has a datasource of a datatype, which has made it
                    //difficult to work as a draw table where  an object can be placed.
                    tb_OutputItem.Text = (res as EItem).UserFriendlyName;
                    tb_OutputItem.Tag = res;
                   }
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
                }
                tb_OutputItem.Text = item.UserFriendlyName;
                tb_OutputItem.Tag = item;
            }
            else if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
            {
                List<EItem> items = null;
                try
                {
                    items = (List<EItem>)(e.Data.GetData(typeof(List<EItem>).ToString()));
                }
                catch (Exception ex)
                {
                    delCheckWindowsException?.Invoke(ex, "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function", false);
                }
                tb_OutputItem.Text = items[0].UserFriendlyName;
                tb_OutputItem.Tag = items[0];
            }
            Cursor = Cursors.Default;
        }
        #endregion

        #region Form control events

        private void dgv_Items_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex > -1)
            {
                string id = dgv_Items.Rows[e.RowIndex].Tag as string;
                if (id != null)
                {
                    InsertIdentifier(id, false);
                }
                else
                {
                    Resource res = dgv_Items.Rows[e.RowIndex].Tag as Resource;
                    if (res != null)
                    {
                        HDAItem hi = res as HDAItem;
                        if (hi != null)
                        {
                            tb_Expression.Text = tb_Expression.Text + string.Format("\"{0}\"" + "(\"{1}\", {2},{3})", res.Alias, hi.CalculatedAggregate.ToString(), hi.CalculatedTimespan.TotalMilliseconds.ToString(), hi.CalculatedEndAt.TotalMilliseconds.ToString());
                        }
                        else
                        {
                            EItem eItem = res as EItem;
                            if (eItem != null)
                            {
                                InsertIdentifier(CsvCalculationFile.GetCalculationIdentifier(eItem), res.ReferToAlias && !string.IsNullOrEmpty(res.Alias));
                            }
                            else
                            {
                                string functionName = res.ReferToAlias && !string.IsNullOrEmpty(res.Alias) ? "Alias" : "Item";
                                string newId = functionName + "(\"" + res.Alias + "\")";
                                tb_Expression.Text = tb_Expression.Text.Insert(tb_Expression.SelectionStart, newId);
                            }
                        }
                    }
                }
            }
        }

        private void btn_Validate_Click(object sender, EventArgs e)
        {
            btn_Validate.Enabled = false;

            // Start the task and update the UI when done to avoid locking it.
            Task.Run(TestCalculation);
        }

        private void btn_Validate_ClickOLD(object sender, EventArgs e)
        {
            List<RpnElement> tokens = new List<RpnElement>();
            List<Resource> items = new List<Resource>();
            string str = "";
            string caption = "";
            bool HasValidationFailed = false;
            if (tb_Name.Text == "")
            {
                str = "Please provide a name for this Calculation.";
                caption = "OPC Expert error";
                tb_Name.Focus();
            }
            else
            {
                try
                {
                    ITokeniser tokeniser = new MathParser();
                    List<string> aliases = new List<string>();
                    foreach (Resource res in VirtualDictionary.Values.ToList())
                    {
                        aliases.Add(res.Alias);
                    }
                    tokens = Parser.ParseExpression(tokeniser, tb_Expression.Text, aliases);
                    foreach (RpnElement token in tokens)
                    {
                        if (token.ElementType == ElementType.GetItem)
                        {
                            Resource src = CheckForItem(token);
                            if (src == null)
                            {
                            }
                            else items.Add(src);
                        }
                        else if (token.ElementType == ElementType.GetAlias)
                        {
                            Resource src = CheckForItem(token);
                            if (src == null)
                            {
                            }
                            else items.Add(src);
                        }
                    }
                }
                catch (Exception ex)
                {
                    str = ex.Message;
                    HasValidationFailed = true;
                }
                if (items.Exists(l => l is EVirtualItem))
                {
                    str = "The expression is not valid because: " + Environment.NewLine + Environment.NewLine + "A virtual item cannot contain another virtual item as an input item";
                    HasValidationFailed = true;
                }
                if (!HasValidationFailed)
                {
                    Type DataType = KnownDataTypes.ConvertToType(cmb_Type.SelectedItem.ToString());
                    EVirtualItem vi = new EVirtualItem(null, items, tb_Name.Text, DataType, tb_Expression.Text, null, null, false, false);
                    object result = vi.Calculate(vi.InputItems, false);
                    if (result.ToString() == "")
                    {
                        if (vi.Properties.GetQuality() == 192)
                            str = "The expression is valid and the result is: ";
                        else str = "The expression is not valid and the result is: ";
                        str += Environment.NewLine;
                        str += Environment.NewLine;
                        if (vi.Properties.GetValueAsString().ToLower() == "unknown")
                            str += "Unknown because an identifier has not been subscribed correctly so it doesn't hold a value yet.";
                        else str += vi.Properties.GetValueAsString();
                        caption = "OPC Expert";
                    }
                    else
                    {
                        str = "The expression is not valid because: " + Environment.NewLine + Environment.NewLine + result;
                        caption = "OPC Expert error";
                    }
                }
            }
            if (HasValidationFailed)
                CustomMessageBox.CustomShowDialog(str, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand, null, null, 340);
            else
                CustomMessageBox.CustomShowDialog(str, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, null, null, 340);
        }

        private void dgv_Items_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            if (dgv_Items.Columns[e.ColumnIndex].Name == "Column_Rate")
            {
                if (e != null)
                {
                    if (e.Value != null)
                    {
                        try
                        {
                            Resource res = dgv_Items.Rows[e.RowIndex].Tag as Resource;
                            if (VirtualDictionary.ContainsKey(res.Alias))
                            {
                                if (res is EItem)
                                {
                                    (res as EItem).Properties.UpdateRate = int.Parse(e.Value.ToString());
                                    //Where the changes to the key are handled.
                                    (VirtualDictionary[res.Alias] as EItem).Properties.UpdateRate = (res as EItem).Properties.UpdateRate;
                                    e.ParsingApplied = true;
                                }
                                else if (res is EServer)
                                {
                                    e.ParsingApplied = false;
                                }
                            }
                            else
                            {
                                CustomMessageBox.CustomShowDialog("The Alias (" + e.Value.ToString() + ") is already being used, try a different one", "OPC Expert", MessageBoxButtons.OK);
                                e.ParsingApplied = false;
                            }
                        }
                        catch (FormatException)
                        {
                            CustomMessageBox.CustomShowDialog("Incorrect format, please try again.", "OPC Expert", MessageBoxButtons.OK);
                            e.ParsingApplied = false;
                        }
                    }
                }
            }
            else if (dgv_Items.Columns[e.ColumnIndex].Name == "Column_Alias")
            {
                if (e != null)
                {
                    if (e.Value != null)
                    {
                        try
                        {
                            Resource res = dgv_Items.Rows[e.RowIndex].Tag as Resource;
                            if (VirtualDictionary.ContainsKey(res.Alias))
                            {
                                if (!VirtualDictionary.ContainsKey(e.Value.ToString()))
                                {
                                    VirtualDictionary.Add(e.Value.ToString(), res);
                                    VirtualDictionary.Remove(res.Alias);
                                    tb_Expression.Text = Regex.Replace(tb_Expression.Text, @"(?<![\w.])" + Regex.Escape(res.Alias) + @"(?![\w.])", e.Value.ToString().Replace("$", "$$"));
                                    res.Alias = e.Value.ToString();
                                    e.ParsingApplied = true;
                                }
                                else
                                {
                                    CustomMessageBox.CustomShowDialog("The Alias (" + e.Value.ToString() + ") is already being used, try a different one", "OPC Expert", MessageBoxButtons.OK);
                                    e.ParsingApplied = false;
                                    dgv_Items.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = res.Alias;
                                }
                            }
                        }
                        catch (FormatException)
                        {
                            CustomMessageBox.CustomShowDialog("Incorrect format, please try again.", "OPC Expert", MessageBoxButtons.OK);
                            e.ParsingApplied = false;
                        }
                    }
                }
            }
            if (e.ParsingApplied)
                btn_Apply.Enabled = true;
        }

        private void nup_Delay_ValueChanged(object sender, EventArgs e)
        {
            btn_Apply.Enabled = true;
        }
        private void nup_Delay_KeyDown(object sender, KeyEventArgs e)
        {
            btn_Apply.Enabled = true;
        }
        private void nup_Rate_ValueChanged(object sender, EventArgs e)
        {
            btn_Apply.Enabled = true;
        }
        private void nup_Rate_KeyDown(object sender, KeyEventArgs e)
        {
            btn_Apply.Enabled = true;
        }

        private void cmb_TimeFrameChoice_SelectedIndexChanged(object sender, EventArgs e)
        {
            btn_Apply.Enabled = true;
        }
        private void tb_Expression_TextChanged(object sender, EventArgs e)
        {
            if (tb_Expression.Text.Trim() == "")
            {
                lb_HelpEquation.BringToFront();
            }
            else
            {
                lb_HelpEquation.SendToBack();
                btn_Apply.Enabled = true;
            }
        }

        private void cmb_Type_SelectedIndexChanged(object sender, EventArgs e)
        {
            lb_TypeDescription.Text = KnownDataTypes.GetDescription(cmb_Type.SelectedItem.ToString());
            btn_Apply.Enabled = true;
        }

        private void tb_Name_TextChanged(object sender, EventArgs e)
        {
            btn_Apply.Enabled = true;
        }
        private void cb_SetInitialValue_CheckedChanged(object sender, EventArgs e)
        {
            tb_SetInitialValue.Enabled = cb_SetInitialValue.Checked;
            btn_Apply.Enabled = true;
        }


        #endregion

        #region ContextMenu

        private void itemValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Resource res = dgv_Items.CurrentRow.Tag as Resource;
            if (res is HDAItem)
            {
                tb_Expression.Text += "\"" + res.Alias + "\"" + "(" + "\"" + (res as HDAItem).CalculatedAggregate.ToString() + "\"" + "," + (res as HDAItem).CalculatedTimespan.TotalMilliseconds.ToString() + "," + (res as HDAItem).CalculatedEndAt.TotalMilliseconds.ToString() + ")";
            }
            else
            {
                tb_Expression.Text = tb_Expression.Text + "\"" + res.Alias + "\"";
            }
            tb_Expression.Focus();
            tb_Expression.Select(tb_Expression.Text.Count(), 0);
        }

        private void qualityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Resource res = dgv_Items.CurrentRow.Tag as Resource;
            if (res is HDAItem)
            {
                tb_Expression.Text += "\"" + res.Alias + "\"" + "(" + "\"" + (res as HDAItem).CalculatedAggregate.ToString() + "\"" + "," + (res as HDAItem).CalculatedTimespan.TotalMilliseconds.ToString() + "," + (res as HDAItem).CalculatedEndAt.TotalMilliseconds.ToString() + ")";
            }
            else
            {
                tb_Expression.Text = tb_Expression.Text + "Alias(" + "\"Quality\"," + "\"" + res.Alias + "\"" + ")";
            }
            tb_Expression.Focus();
            tb_Expression.Select(tb_Expression.Text.Count(), 0);
            rbtn_DoCalculate.Checked = true;
        }

        private void valueChangedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Resource res = dgv_Items.CurrentRow.Tag as Resource;
            if (res is HDAItem)
            {
                tb_Expression.Text += res.Alias + "(" + "\"" + (res as HDAItem).CalculatedAggregate.ToString() + "\"" + "," + (res as HDAItem).CalculatedTimespan.TotalMilliseconds.ToString() + "," + (res as HDAItem).CalculatedEndAt.TotalMilliseconds.ToString() + ")";
            }
            else
            {
                tb_Expression.Text = tb_Expression.Text + res.Alias + "(" + "\"" + "ValueChanged" + "\"" + ")";
            }
            tb_Expression.Focus();
            tb_Expression.Select(tb_Expression.Text.Count(), 0);
        }

        private void cmsVirtualRightClick_Opening(object sender, CancelEventArgs e)
        {
            Resource res = dgv_Items.CurrentRow.Tag as Resource;
            TSMI_ItemValue.Visible = false;
            TSMI_ItemQuality.Visible = false;
            TSMI_ItemValueChanged.Visible = false;
            TSMI_ItemTimestamp.Visible = false;
            if (res is HDAItem)
            {
                TSMI_ItemValue.Visible = true;
                TSMI_ItemValue.ToolTipText = "Returns the value of the most recent update";
            }
            else if (res is EServer)
            {
                TSMI_ItemValue.Visible = true;
                TSMI_ItemValue.ToolTipText = "Returns the connection property of the server";
            }
            else
            {
                TSMI_ItemValue.Visible = true;
                TSMI_ItemQuality.Visible = true;
                TSMI_ItemTimestamp.Visible = true;
                TSMI_ItemValue.ToolTipText = "Returns the value of the most recent update";
                TSMI_ItemQuality.ToolTipText = "Returns the quality of the most recent update";
                TSMI_ItemValueChanged.ToolTipText = "Check if the value has changed since the last update";
                TSMI_ItemTimestamp.ToolTipText = "Returns the timestamp of the most recent update";
            }
        }

        #endregion


        private void tb_OutputItem_TextChanged(object sender, EventArgs e)
        {
            if (tb_OutputItem.Text != "")
            {
                cb_OutputItem.Checked = true;
                btn_Apply.Enabled = true;
                cb_CheckLastWrittenValue.Enabled = true;
            }
        }
        private void cb_OutputItem_CheckedChanged(object sender, EventArgs e)
        {
            btn_Apply.Enabled = true;
        }

        private void rbtn_DoCalculate_CheckedChanged(object sender, EventArgs e)
        {
            btn_Apply.Enabled = true;
        }

        private void btn_Details_Click(object sender, EventArgs e)
        {
            int btnOrgY = btn_Details.Location.Y;

            if (tabControl1.Visible)
            {
                tabControl1.Visible = false;
                MinimumSize = PreviousMinimumSize;
                Size = new Size(Size.Width, PreviousSize.Height);

                //Resetting Anchors - They were set to Bottom
                btn_Details.Anchor = PreviousButtonAnchors;
                btn_Apply.Anchor = PreviousButtonAnchors;
                btn_ok.Anchor = PreviousButtonAnchors;
                btn_Validate.Anchor = PreviousButtonAnchors;
                dgv_Items.Anchor = PreviousBottomAnchors;
                lb_HelpDragDrop.Anchor = PreviousBottomAnchors;
                lb_HelpEquation.Anchor = PreviousTopAnchors;
                tb_Expression.Anchor = PreviousTopAnchors;

                btn_Details.Text = "&More";
            }
            else
            {
                //Setting Anchors to Top - This fixes the btn_Apply button on the dialog
                PreviousButtonAnchors = btn_Details.Anchor;
                PreviousBottomAnchors = dgv_Items.Anchor;
                PreviousTopAnchors = tb_Expression.Anchor;

                btn_Details.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                btn_Apply.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                btn_ok.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                btn_Validate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                dgv_Items.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                lb_HelpDragDrop.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                lb_HelpEquation.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                tb_Expression.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

                PreviousSize = Size;
                int newWidth = Height + tabControl1.Height;
                MaximumSize = new Size(4096, newWidth); //Because the constructor is limiting the forms y coordinates to a smaller size, this line needs to be here.
                Height = newWidth; // This has to be here.We need to make the form bigger before we make the visible true
                tabControl1.Visible = true;
                tabControl1.Location = new Point(tabControl1.Location.X, btn_Details.Location.Y + btn_Details.Height + btn_Details.Margin.Bottom);  // This has to be called after the tabcontrol has moved otherwise they appear at the bottom of the tabcontrol           
                PreviousMinimumSize = MinimumSize;
                MinimumSize = new Size(PreviousMinimumSize.Width, Height);
                btn_Details.Text = "&Less";
            }
        }
    }
}
