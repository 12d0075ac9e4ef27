using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Debugging;
using Resources;
using Resources.InterProcess;

namespace OPCExpert
{
    /// <summary>
    /// Handlers of the item lists (the virtual real-time list and the lists of the bridge/archive
    /// tabs, which share these handlers), their column menu and the alarms and events list menu.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Virtual list

        private void lv_RetrieveVirtualListViewItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            ListView lv = sender as ListView;
            ListViewItem row = null;
            if (lv != null && m_Listviews.TryGetValue(lv, out List<EItem> items) && e.ItemIndex < items.Count)
            {
                ListViewTypes type;
                if (!m_ListType.TryGetValue(lv, out type)) type = ListViewTypes.RealTime;
                try
                {
                    row = CreateVirtualListViewItem(type, items[e.ItemIndex], e.ItemIndex);
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError($"Error drawing row {e.ItemIndex}. Exception: {ex.Message}");
                }
            }
            // A virtual list must always get a row, with one cell per column.
            if (row == null)
            {
                row = new ListViewItem("");
                for (int i = 1; lv != null && i < lv.Columns.Count; i++) row.SubItems.Add("");
            }
            e.Item = row;
        }

        private void lv_SearchForVirtualListViewItem(object sender, SearchForVirtualItemEventArgs e)
        {
            ListView lv = sender as ListView;
            if (lv == null || string.IsNullOrEmpty(e.Text) || !m_Listviews.TryGetValue(lv, out List<EItem> items)) return;
            string searchtext = e.Text.ToLower();
            int start = Math.Max(0, Math.Min(e.StartIndex, items.Count));
            int found = items.FindIndex(start, i => i != null && (i.UserFriendlyName ?? "").ToLower().StartsWith(searchtext));
            if (found != -1) e.Index = found;
        }

        /// <summary>
        /// Sorts the list's items by the text of the clicked column; a second click on the same
        /// column reverses the order. The "#" column restores the order the items were added in.
        /// </summary>
        private void lvSubscribedItems_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            ListView lv = sender as ListView;
            if (lv == null || !m_Listviews.TryGetValue(lv, out List<EItem> items)) return;

            if (e.Column == lvwColumnSorter.SortColumn)
                lvwColumnSorter.Order = lvwColumnSorter.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            else
            {
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }
            ListViewTypes type;
            if (!m_ListType.TryGetValue(lv, out type)) type = ListViewTypes.RealTime;

            lock (items)
            {
                Comparison<EItem> compare;
                if (lv.Columns[e.Column] == Natural_Order)
                    compare = (a, b) => (a?.Properties?.NaturalOrder ?? 0).CompareTo(b?.Properties?.NaturalOrder ?? 0);
                else
                {
                    Dictionary<EItem, string> keys = new Dictionary<EItem, string>();
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i] == null || keys.ContainsKey(items[i])) continue;
                        ListViewItem row = CreateVirtualListViewItem(type, items[i], i);
                        keys[items[i]] = row != null && e.Column < row.SubItems.Count ? row.SubItems[e.Column].Text : "";
                    }
                    compare = (a, b) =>
                    {
                        string x = a != null && keys.ContainsKey(a) ? keys[a] : "";
                        string y = b != null && keys.ContainsKey(b) ? keys[b] : "";
                        // Numbers sort by value and before text, so the order stays consistent.
                        bool nx = double.TryParse(x, out double dx), ny = double.TryParse(y, out double dy);
                        if (nx && ny) return dx.CompareTo(dy);
                        if (nx != ny) return nx ? -1 : 1;
                        return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
                    };
                }
                if (lvwColumnSorter.Order == SortOrder.Descending)
                    items.Sort((a, b) => compare(b, a));
                else
                    items.Sort(compare);
            }
            lv.SelectedIndices.Clear();
            lv.Invalidate();
        }

        private void lvSubscribedItems_MouseUp(object sender, MouseEventArgs e)
        {
            LastFocused = eFocused.ItemListView;
            Updatelbl_RowCount(sender);
            ListView lv = sender as ListView;
            // A right click below the rows, with nothing selected, offers the column chooser.
            if (e.Button == MouseButtons.Right && lv != null && lv.SelectedIndices.Count == 0 && lv.GetItemAt(e.X, e.Y) == null)
                cmsColumnRightClick.Show(lv, e.Location);
        }

        /// <summary>Double-clicking an item of the list opens its write window.</summary>
        private void lvSubscribedItems_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            ListView lv = sender as ListView;
            if (lv == null || lv.SelectedIndices.Count == 0) return;
            LastFocused = eFocused.ItemListView;
            lv.Focus();
            TSB_Write_Click(sender, e);
        }

        /// <summary>
        /// Ctrl+A selects every row and Ctrl+C copies the selection (Delete, F5 and F6 are the
        /// shortcuts of the right-click menu).
        /// </summary>
        private void ListView_KeyDown(object sender, KeyEventArgs e)
        {
            ListView lv = sender as ListView;
            if (lv == null) return;
            LastFocused = eFocused.ItemListView;
            if (e.KeyCode == Keys.A && e.Control)
            {
                // A virtual list has no select-all of its own.
                lv.BeginUpdate();
                for (int i = 0; i < lv.VirtualListSize; i++) lv.SelectedIndices.Add(i);
                lv.EndUpdate();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.C && e.Control)
            {
                copyToolStripMenuItem_Click(sender, e);
                e.Handled = true;
            }
        }

        #endregion

        #region Drag and drop

        private void lvSubscribedItems_ItemDrag(object sender, ItemDragEventArgs e)
        {
            ListView lv = sender as ListView;
            if (lv == null || lv.SelectedIndices.Count == 0) return;
            LastFocused = eFocused.ItemListView;
            DataObject data = CreateDataTransferObject(lv, false);
            if (data != null)
                lv.DoDragDrop(data, DragDropEffects.Copy);
        }

        private void lvSubscribedItems_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (this.ClientRectangle.Contains(this.PointToClient(Control.MousePosition)))
            {
                e.UseDefaultCursors = false;
                Cursor.Current = e.Effect == DragDropEffects.None ? Cursors.No : (_DropCursor ?? Cursors.Hand);
            }
            else
                e.UseDefaultCursors = true;
        }

        private void lvSubscribedItems_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed || e.Action == DragAction.Drop)
                this.Cursor = DefaultCursor;
        }

        private static bool HasDraggedResources(IDataObject data)
        {
            return data.GetDataPresent(typeof(TreeNode).ToString(), false) ||
                   data.GetDataPresent(typeof(EItem).ToString(), false) ||
                   data.GetDataPresent(typeof(List<EItem>).ToString(), false);
        }

        private void lvRealTimeItems_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = HasDraggedResources(e.Data) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void lvSubscribedItems_DragOver(object sender, DragEventArgs e)
        {
            // Items dragged out of a list are not dropped back onto the list they came from.
            ListView lv = sender as ListView;
            bool fromSameList = e.Data.GetDataPresent(typeof(ListView).ToString(), false) && e.Data.GetData(typeof(ListView)) == lv;
            e.Effect = HasDraggedResources(e.Data) && !fromSameList ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// Items (or the items of a branch) dragged from a tree are subscribed at the default
        /// subscription rate and added to the real-time list.
        /// </summary>
        private void lvRealTimeItems_DragDrop(object sender, DragEventArgs e)
        {
            this.Cursor = DefaultCursor;
            List<EItem> items = new List<EItem>();
            try
            {
                if (e.Data.GetDataPresent(typeof(List<EItem>).ToString(), false))
                    items.AddRange((List<EItem>)e.Data.GetData(typeof(List<EItem>).ToString()));
                else if (e.Data.GetDataPresent(typeof(EItem).ToString(), false))
                    items.Add((EItem)e.Data.GetData(typeof(EItem)));
                else if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
                {
                    Resource resource = ((TreeNode)e.Data.GetData(typeof(TreeNode)))?.Tag as Resource;
                    if (resource is EItem item)
                        items.Add(item);
                    else if (resource is EBranch branch)
                        items.AddRange(branch.Items.Values);
                    else if (resource is EServer server)
                        items.AddRange(server.Items.Values);
                }
            }
            catch (Exception ex)
            {
                CheckWindowsException(ex, "OPC Expert error 12100503 - OPC Expert failed to perform drag drop function", false);
                return;
            }
            // Method nodes are called, not subscribed; items already in the list stay once.
            items = items.Where(i => i != null && !(i is SQLItem) && !m_Listviews[lvRealTimeItems].Contains(i)
                                     && !(i is UAItem ua && ua.Item.NodeClass == Opc.Ua.NodeClass.Method)).Distinct().ToList();
            if (items.Count == 0) return;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += BackgroundThread_Work;
            worker.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
            worker.RunWorkerAsync(new List<object> { new MethodToPerform(Method.SubscribeItems), items, ExpertConfiguration.Options.SubscriptionRate });
        }

        #endregion

        #region Column menu

        private void ToggleColumn(ToolStripMenuItem menu, ColumnHeader column)
        {
            if (column.Width > 0)
            {
                column.Tag = column.Width;
                column.Width = 0;
                menu.Checked = false;
            }
            else
            {
                column.Width = column.Tag is int width && width > 0 ? width : 80;
                menu.Checked = true;
            }
        }

        private void ts_Type_Click(object sender, EventArgs e) => ToggleColumn(TSMI_Type, m_Icon);
        private void ts_Status_Click(object sender, EventArgs e) => ToggleColumn(TSMI_Status, Status);
        private void ts_Computer_Click(object sender, EventArgs e) => ToggleColumn(TSMI_Computer, ComputerName);
        private void ts_OPCServer_Click(object sender, EventArgs e) => ToggleColumn(TSMI_OPCServer, ServerName);
        private void ts_ItemLocation_Click(object sender, EventArgs e) => ToggleColumn(TSMI_ItemLocation, Item_ID);
        private void ts_Item_Click(object sender, EventArgs e) => ToggleColumn(TSMI_Item, Item_Name);
        private void ts_Value_Click(object sender, EventArgs e) => ToggleColumn(TSMI_Value, Value);
        private void ts_Timestamp_Click(object sender, EventArgs e) => ToggleColumn(TSMI_Timestamp, TimeStamp_Source);
        private void ts_Quality_Click(object sender, EventArgs e) => ToggleColumn(TSMI_Quality, Quality);
        private void ts_UpdateRate_Click(object sender, EventArgs e) => ToggleColumn(TSMI_UpdateRate, Update_Rate);
        private void ts_DataType_Click(object sender, EventArgs e) => ToggleColumn(TSMI_DataType, Data_Type);
        private void ts_UpdateCount_Click(object sender, EventArgs e) => ToggleColumn(TSMI_UpdateCount, Update_Count);
        private void TSMI_NaturalOrder_Click(object sender, EventArgs e) => ToggleColumn(TSMI_NaturalOrder, Natural_Order);

        /// <summary>Each entry is checked when its column is shown (width above zero).</summary>
        private void cmsColumnRightClick_Opening(object sender, CancelEventArgs e)
        {
            TSMI_Type.Checked = m_Icon.Width > 0;
            TSMI_Status.Checked = Status.Width > 0;
            TSMI_Computer.Checked = ComputerName.Width > 0;
            TSMI_OPCServer.Checked = ServerName.Width > 0;
            TSMI_ItemLocation.Checked = Item_ID.Width > 0;
            TSMI_Item.Checked = Item_Name.Width > 0;
            TSMI_Value.Checked = Value.Width > 0;
            TSMI_Timestamp.Checked = TimeStamp_Source.Width > 0;
            TSMI_Quality.Checked = Quality.Width > 0;
            TSMI_UpdateRate.Checked = Update_Rate.Width > 0;
            TSMI_DataType.Checked = Data_Type.Width > 0;
            TSMI_UpdateCount.Checked = Update_Count.Width > 0;
            TSMI_NaturalOrder.Checked = Natural_Order.Width > 0;
        }

        /// <summary>Delete and Properties need a selected event; Clear All needs any event.</summary>
        private void cms_AEItems_Opening(object sender, CancelEventArgs e)
        {
            TSMI_AEDelete.Enabled = lvAEItems.SelectedItems.Count > 0;
            TSMI_AEProperties.Enabled = lvAEItems.SelectedItems.Count > 0;
            TSMI_AEClearAll.Enabled = lvAEItems.Items.Count > 0;
        }

        #endregion
    }
}
