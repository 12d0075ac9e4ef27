/*
 * Shows messages as rows of a details list and keeps a MessageInfo window in step with them.
 * Server tabs registered through AddDataSource raise property-change events. On a received-message
 * or resource-loaded event, BridgeUpdate drains the tab's queue through AddMessages into
 * AddMessage, which switches to the UI thread, builds a row and stores a clone in MessageInfo's
 * list. Each row's Tag is its index in that list, so rows and stored clones stay aligned only
 * while both are added to and cleared together. A right-click menu hides and shows columns by
 * setting their width to zero, and its check marks are reset from the widths each time it opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Expert_Server_Configuration;
using Resources;
using CommonInterfaces;


namespace VelraVo
{
    public partial class VelraVo : UserControl
    {
        /// <summary>
        /// Created once in the constructor and never replaced. It owns ListOfMessages, the store
        /// that row Tags index into, and it calls back into this control to move the highlighted
        /// row.
        /// </summary>
        private MessageInfo MessageInfoModule = null;

        /// <summary>
        /// Used by AddMessage to re-enter itself through Invoke when it is called off the UI
        /// thread.
        /// </summary>
        public delegate void delsMessageInfo(ResourceInfo m);

        public delegate void delsMessageInfoList(List<ResourceInfo> m);

        public ListView ListView
        {
            get { return lvMessages; }
            set { lvMessages = value; } 
        }

        public VelraVo()
        {
            InitializeComponent();
            lvMessages.FullRowSelect = true;

            //This is Reflection to remove the flicker from the codes
            lvMessages.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(lvMessages, true, null);
            
            //Create Message Info Window
            MessageInfoModule = new MessageInfo();
            // MessageInfo reports a row index through these two delegates, and this control
            // highlights or selects the matching list row.
            MessageInfoModule.delUpdateMessageSelection += new MessageInfo.delvoidInt(UpdateMessageSelection);
            MessageInfoModule.delUpdateLastMessageSelection += new MessageInfo.delvoidInt(UpdateLastMessageSelection);
        }

        public void AddDataSource(ServerTab bridgesource)
        {
            bridgesource.TabPropertyUpdate += BridgeUpdate;
        }

        /// <summary>
        /// This function set the column by the column size. 
        /// This function should be called before any messages added to VelraVo
        /// </summary>
        /// <param name="columnsizes"></param>
        public void SetColumns(Dictionary<string, int> columnsizes)
        {
            // Columns are matched by header text, so the keys must equal the designer texts
            // exactly, such as "Date/Time". Unknown keys are ignored, and columns with no key keep
            // their current width.
            foreach (ColumnHeader colu in ListView.Columns)
            {
                if (columnsizes.ContainsKey(colu.Text))
                {
                    colu.Width = columnsizes[colu.Text];
                }
            }
        }

        public Dictionary<string, int> GetColumns()
        {
            Dictionary<string, int> columnsize = new Dictionary<string, int>();
            // Keys are header texts, so the result can be passed back to SetColumns to restore
            // widths, including 0 for hidden columns. Add throws on a repeated key, and the six
            // designer texts are all distinct.
            foreach (ColumnHeader colu in ListView.Columns)
            {
                columnsize.Add(colu.Text, colu.Width);
            }
            return columnsize;
        }

        private void BridgeUpdate(object sender, PropertyChangedEventArgs e)
        {
            // Enum.Parse throws ArgumentException if the property name is not a member of
            // BridgePropertyChangedEvents, so every event a tab raises must use a member name.
            BridgePropertyChangedEvents eventtype = (BridgePropertyChangedEvents)Enum.Parse(typeof(BridgePropertyChangedEvents), e.PropertyName);
            ServerTab bridge = sender as ServerTab;

            switch(eventtype) 
            {
                case BridgePropertyChangedEvents.Bridge_Connected:
                    break;
                case BridgePropertyChangedEvents.Bridge_Disconnect:
                    break;
                case BridgePropertyChangedEvents.BridgeMessageQueueUpdate:
                    break;
                case BridgePropertyChangedEvents.MessageRecieved:
                case BridgePropertyChangedEvents.Bridge_ResourceLoaded:
                    // A received message (the UA server tab's event) or a finished resource load moves
                    // queued messages into the list. The other events are ignored here.
                    AddMessages(bridge?.BridgeMessageQueue);
                    bridge?.BridgeMessageQueue.Clear();
                    break;
            }
        }

        public void RemoveDataSource(ServerTab bridgesource)
        {
            // Any exception from unsubscribing is swallowed, so this call never throws.
            try { bridgesource.TabPropertyUpdate -= BridgeUpdate; }
            catch (Exception) { }
        }

        public void AddMessage(ResourceInfo message)
        {
            // Invoke blocks until the UI thread has run the nested AddMessage call. The return
            // keeps the worker thread from touching the list itself.
            if (lvMessages.InvokeRequired)
            {
                delsMessageInfo d = AddMessage;
                lvMessages.Invoke(d, new object[] { message });
                return;
            }
            lock (lvMessages)
            {
                ListViewItem lvi = new ListViewItem(message.MessageLevel.ToString());
                lvi.SubItems.Add(message.Source.ToString());
                // Each new source name adds one checked entry under the Source menu item. Setting
                // Name below is what lets ContainsKey find it on the next message, so a source is
                // listed only once.
                if (!TSMI_MessagesSource.DropDownItems.ContainsKey(message.Source))
                {
                    var smi = TSMI_MessagesSource.DropDownItems.Add(message.Source) as ToolStripMenuItem;
                    smi.Name = message.Source;
                    smi.Checked = true;
                    smi.CheckedChanged += SourceItem_CheckedChanged;
                }
                // This column shows the time the row was added here, not a time carried by the
                // message.
                lvi.SubItems.Add(DateTime.Now.ToString());
                if (message.ErrorCode == 2264924160)
                    lvi.SubItems.Add("N/A");
                else
                    lvi.SubItems.Add("0x" + message.ErrorCode.ToString("X2"));
                if (message.ComputerName == null)
                    lvi.SubItems.Add("N/A");
                else
                    lvi.SubItems.Add(message.ComputerName);
                // Newlines become five spaces so the whole description stays on one row.
                lvi.SubItems.Add(message.Description.Replace(Environment.NewLine, "     "));
                // Only Error, Warning and Information set an image index. Any other level leaves
                // the row without an image.
                switch (message.MessageLevel)
                {
                    case ResourceInfo.Level.Error:
                        lvi.ImageIndex = 16;
                        break;
                    case ResourceInfo.Level.Warning:
                        lvi.ImageIndex = 30;
                        break;
                    case ResourceInfo.Level.Information:
                        lvi.ImageIndex = 8;
                        break;
                }
                // The Tag is taken before the clone is appended, so it equals the clone's index.
                // With 3 stored messages, the new row gets Tag 3 and its clone lands at position
                // 3.
                lvi.Tag = MessageInfoModule.ListOfMessages.Count();
                lvMessages.Items.Add(lvi);
                lvi.EnsureVisible();
                MessageInfoModule.ListOfMessages.Add(message.Clone());
            }
        }

        private void SourceItem_CheckedChanged(object sender, EventArgs e)
        {
            var source = (sender as ToolStripMenuItem).Name;
            if ((sender as ToolStripMenuItem).Checked)
            {
            }
            else
            {
                foreach (var msg in lvMessages.Items)
                {
                }
            }
        }

        public void AddMessages(ResourceQueue messages)
        {
            ResourceInfo[] infos = new ResourceInfo[messages.Count];
            // The queue is copied to an array and emptied before any row is added. Rows are then
            // built from this snapshot, and null entries are skipped.
            messages.CopyTo(infos, 0);
            messages.Clear();

            foreach(ResourceInfo info in infos) 
            {
                if (info != null) AddMessage(info);
            }
        }

        /// <summary>
        /// All three stores are cleared together, which keeps Tags aligned for the next message,
        /// whose Tag will be 0. The source submenu is emptied as well, so sources are listed again
        /// as they reappear.
        /// </summary>
        public void ClearMessages()
        {
            lvMessages.Items.Clear();
            TSMI_MessagesSource.DropDownItems.Clear();
            MessageInfoModule.ListOfMessages.Clear();
        }

        public void UpdateMessageSelection(int i)
        {
            try
            {
                // Colors are reset on every row first, so at most one row carries the highlight.
                // Any exception, such as an index past the last row, is swallowed and leaves the
                // list unhighlighted.
                ResetListViewItemsBackColor();
                lvMessages.Items[i].BackColor = SystemColors.Highlight;
                lvMessages.Items[i].ForeColor = System.Drawing.Color.White;
                lvMessages.Invalidate();
                lvMessages.Items[i].EnsureVisible();
            }
            catch (System.Exception)
            {
            }
        }

        private void lvMessages_DoubleClick(object sender, EventArgs e)
        {
            var lvList = (ListView)sender;
            // MultiSelect is off, so the first selected item is the only one. Its Tag is the index
            // MessageInfo uses to find the stored clone.
            ListViewItem item = lvList.SelectedItems[0];
            MessageInfoModule.ShowMessage(item.Tag);
            MessageInfoModule.BringToFront();
        }

        private void cmsMessagesRightClick_Opening(object sender, CancelEventArgs e)
        {
            UpdateMessageColumnRightClick();
        }

        public void UpdateLastMessageSelection(int i)
        {
            ResetListViewItemsBackColor();
            // The bounds check makes an out-of-range index a no-op after the colors are reset.
            if (lvMessages.Items.Count > i) lvMessages.Items[i].Selected = true;
        }

        private void TSMI_View_DropDownOpening(object sender, EventArgs e)
        {
            if (lvMessages.Items.Count == 0)
                TSMI_ClearMessages.Enabled = false;
            else
                TSMI_ClearMessages.Enabled = true;
        }

        public void ResetListViewItemsBackColor()
        {
            foreach (ListViewItem item in lvMessages.Items)
            {
                item.BackColor = Color.Transparent;
                item.ForeColor = System.Drawing.Color.Black;
            }
        }

        #region Control Right Click Checking
        /// <summary>
        /// Check marks follow the widths: any column with width above 0 counts as shown. Running
        /// this as the menu opens keeps the checks right after SetColumns or a column drag changes
        /// a width.
        /// </summary>
        public void UpdateMessageColumnRightClick()
        {
            if (ch_Level.Width > 0)
                TSMI_MessagesLevel.Checked = true;
            else
                TSMI_MessagesLevel.Checked = false;

            if (ch_Source.Width > 0)
                TSMI_MessagesSource.Checked = true;
            else
                TSMI_MessagesSource.Checked = false;

            if (ch_Time.Width > 0)
                TSMI_MessagesDateTime.Checked = true;
            else
                TSMI_MessagesDateTime.Checked = false;

            if (ch_ErrorCode.Width > 0)
                TSMI_MessagesErrorCode.Checked = true;
            else
                TSMI_MessagesErrorCode.Checked = false;

            if (ch_ComputerName.Width > 0)
                TSMI_MessagesComputerName.Checked = true;
            else
                TSMI_MessagesComputerName.Checked = false;

            if (ch_Description.Width > 0)
                TSMI_MessagesDescription.Checked = true;
            else
                TSMI_MessagesDescription.Checked = false;

        }

        /// <summary>
        /// The six toggle handlers share one pattern: width 0 hides a column, and showing it again
        /// uses a fixed width rather than the previous one. That width is 100 for all columns
        /// except Description, which gets 600, so Level (designed at 83) and Date/Time (designed at
        /// 180) reopen at 100.
        /// </summary>
        private void ts_Messages_Level_Click(object sender, EventArgs e)
        {
            if (ch_Level.Width > 0)
            {
                ch_Level.Width = 0;
                TSMI_MessagesLevel.Checked = false;
            }
            else
            {
                ch_Level.Width = 100;
                TSMI_MessagesLevel.Checked = true;
            }
        }

        private void ts_Messages_DateTime_Click(object sender, EventArgs e)
        {
            if (ch_Time.Width > 0)
            {
                ch_Time.Width = 0;
                TSMI_MessagesDateTime.Checked = false;
            }
            else
            {
                ch_Time.Width = 100;
                TSMI_MessagesDateTime.Checked = true;
            }
        }

        private void ts_Messages_ErrorCode_Click(object sender, EventArgs e)
        {
            if (ch_ErrorCode.Width > 0)
            {
                ch_ErrorCode.Width = 0;
                TSMI_MessagesErrorCode.Checked = false;
            }
            else
            {
                ch_ErrorCode.Width = 100;
                TSMI_MessagesErrorCode.Checked = true;
            }
        }

        private void ts_Messages_ComputerName_Click(object sender, EventArgs e)
        {
            if (ch_ComputerName.Width > 0)
            {
                ch_ComputerName.Width = 0;
                TSMI_MessagesComputerName.Checked = false;
            }
            else
            {
                ch_ComputerName.Width = 100;
                TSMI_MessagesComputerName.Checked = true;
            }
        }

        private void ts_Messages_Description_Click(object sender, EventArgs e)
        {
            if (ch_Description.Width > 0)
            {
                ch_Description.Width = 0;
                TSMI_MessagesDescription.Checked = false;
            }
            else
            {
                ch_Description.Width = 600;
                TSMI_MessagesDescription.Checked = true;
            }
        }

        private void TSMI_MessagesSource_Click(object sender, EventArgs e)
        {
            if (ch_Source.Width > 0)
            {
                ch_Source.Width = 0;
                TSMI_MessagesSource.Checked = false;
            }
            else
            {
                ch_Source.Width = 100;
                TSMI_MessagesSource.Checked = true;
            }                
        }

        private void lvMessages_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (sender is MouseButtons)
            {
                var mouseButtons = (MouseButtons)sender;
                if (mouseButtons == MouseButtons.Right)
                {
                    UpdateMessageColumnRightClick();
                }
            }
        }

        private void TSMI_ClearMessages_Click(object sender, EventArgs e)
        {
            // This clears the rows and stored messages together, so Tags restart at 0. Unlike
            // ClearMessages, it leaves the source submenu entries in place.
            lvMessages.Items.Clear();
            MessageInfoModule.ListOfMessages.Clear();
        }

        #endregion

        private void lvMessages_KeyDown(object sender, KeyEventArgs e)
        {
            if (lvMessages.SelectedItems.Count > 0)
            {
                if (e.KeyCode == Keys.Return)
                {
                    var lvList = (ListView)sender;
                    ListViewItem item = lvList.SelectedItems[0];
                    // Return on a selected row opens the same MessageInfo view as a double-click,
                    // but without bringing the window to the front.
                    MessageInfoModule.ShowMessage(item.Tag); 
                }
            }
        }
    }
}
