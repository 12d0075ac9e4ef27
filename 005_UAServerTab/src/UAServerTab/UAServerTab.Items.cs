/*
 * Context-menu, button and column-header handlers for the item list. The enable, disable, pause
 * and resume handlers read the current selection through GetSelectedItems and split it by type.
 * UAItems are handled through ServerManager, while the other items are changed locally as
 * EVirtualItem. When ServerManager is not connected, those local changes go to
 * ServerCreator.UpdateItems. Each of these handlers, and the column sort, ends by setting the
 * shared updaterecieved flag. The menu-opening handler picks which menu entries are visible from
 * the same selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Opc.Ua;
using Resources;
using UAServerCreator = Expert_Server_Configuration.UAServerCreator;

namespace UAServerTab
{
    public partial class UAServerTab : UserControl
    {
        /// <summary>
        /// Turns the selected items on. Each UAItem gets its own "Enable" call with true through
        /// ServerManager.CallMethod, whether or not the server is connected. Every other item is
        /// treated as an EVirtualItem: it is changed in place and also collected for ServerCreator.
        /// </summary>
        private void enableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The selection is read once at the start, so later changes to the list view during
            // the loop do not change which items are handled.
            List<EItem> items = GetSelectedItems();
            List<EVirtualItem> remoteVirtualItems = new List<EVirtualItem>();

            foreach (EItem i in items)
            {
                // Anything that is not a UAItem is cast with "as" and used as an EVirtualItem, so
                // the selection is expected to hold only these two kinds.
                if (i is UAItem)
                    ServerManager.CallMethod(i, "Enable", new object[] {true});
                else
                {
                    (i as EVirtualItem).SetEnabled(true);
                    remoteVirtualItems.Add(i as EVirtualItem);
                }
            }
            // When connected, virtual items are only changed locally here and ServerCreator is not
            // called. When offline, the collected list is passed in one call, even if it is empty
            // because every selected item was a UAItem.
            if (!ServerManager.Connected)
            {
                ServerCreator.UpdateItems(remoteVirtualItems);
            }
            // Set after the server calls and the ServerCreator update, so it follows the state
            // changes rather than coming before them.
            updaterecieved = true;
        }

        /// <summary>
        /// Unlike enable, resume gathers UAItems and virtual items into one list. Its UAItems then
        /// go to the connected server, or the whole list goes to ServerCreator when offline.
        /// </summary>
        private void unpauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<EItem> items = GetSelectedItems();
            List<EItem> remoteVirtualItems = new List<EItem>();

            foreach (EItem i in items)
            {
                // UAItems are only collected here and are not changed locally; their pause state
                // is sent in one batch after the loop.
                if (i is UAItem)
                    remoteVirtualItems.Add(i);
                else
                {
                    (i as EVirtualItem).SetPaused(false);
                    remoteVirtualItems.Add(i as EVirtualItem);
                }
            }
            // When connected, the UAItems of the mixed list go to ChangePauseStatus. When
            // offline, the same list is cast to EVirtualItem for ServerCreator.
            if (ServerManager.Connected)
            {
                // OfType drops the virtual items, so only UAItems reach ChangePauseStatus. False
                // means resume. For example, a selection of two UAItems and one virtual item sends
                // a list of two.
                ServerManager.ChangePauseStatus(remoteVirtualItems.OfType<UAItem>().ToList(), false);
            }
            else
                ServerCreator.UpdateItems(remoteVirtualItems.Cast<EVirtualItem>().ToList());
            updaterecieved = true;
        }

        /// <summary>
        /// Mirror of the resume handler with the flag set to true. Virtual items are paused locally
        /// first, then UAItems go to ChangePauseStatus as a batch when connected, or the whole list
        /// goes to ServerCreator when offline.
        /// </summary>
        private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<EItem> items = GetSelectedItems();
            List<EItem> remoteVirtualItems = new List<EItem>();

            foreach (EItem i in items)
            {
                if (i is UAItem)
                    remoteVirtualItems.Add(i);
                else
                {
                    (i as EVirtualItem).SetPaused(true);
                    remoteVirtualItems.Add(i as EVirtualItem);
                }
            }
            // The second argument true requests pausing; the resume handler passes false to the
            // same call.
            if (ServerManager.Connected)
            {
                ServerManager.ChangePauseStatus(remoteVirtualItems.OfType<UAItem>().ToList(), true);
            }
            else
                ServerCreator.UpdateItems(remoteVirtualItems.Cast<EVirtualItem>().ToList());
            updaterecieved = true;
        }

        /// <summary>
        /// Mirror of the enable handler, with false passed to both the remote "Enable" method and
        /// SetEnabled. UAItems get one call each instead of a batch.
        /// </summary>
        private void disableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<EItem> items = GetSelectedItems();
            List<EVirtualItem> remoteVirtualItems = new List<EVirtualItem>();

            foreach (EItem i in items)
            {
                // The same "Enable" method name is used for both directions; only the boolean
                // argument chooses between turning on and turning off.
                if (i is UAItem)
                    ServerManager.CallMethod(i, "Enable", new object[] {false});
                else
                {
                    (i as EVirtualItem).SetEnabled(false);
                    remoteVirtualItems.Add(i as EVirtualItem);
                }
            }
            // As in enable, virtual items are pushed to ServerCreator only when offline. While
            // connected they are only changed locally in this handler.
            if (!ServerManager.Connected)
            {
                ServerCreator.UpdateItems(remoteVirtualItems);
            }
            updaterecieved = true;
        }

        /// <summary>
        /// Sets which context-menu entries are visible before the menu shows, based on the
        /// selection at that moment. The trend entry is not touched in the all-UAItem branch, so it
        /// keeps whatever visibility it had before.
        /// </summary>
        private void cms_RightClick_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            List<EItem> items = GetSelectedItems();

            // TrueForAll returns true for an empty list, so an empty selection takes this branch
            // and shows synchronize and refresh status.
            if (items.TrueForAll(i => i is UAItem))
            {
                editToolStripMenuItem.Visible = false;
                synchronizeToolStripMenuItem.Visible = true;
                refreshStatusToolStripMenuItem.Visible = true;

                // The loop body does not use the item. Read history therefore becomes visible when
                // at least one item is selected and the server type is OpcDa; in this branch it is
                // never set back to hidden.
                foreach (EItem i in items)
                {
                    if (ServerCreator.UAServerType == UAServerCreator.ServerType.OpcDa)
                    {
                        readHistoryToolStripMenuItem.Visible = true;
                    }
                }
            }
            else
            {
                // A selection with at least one non-UAItem hides all server-side entries:
                // synchronize, trend, read history and refresh status.
                synchronizeToolStripMenuItem.Visible = false;
                trendToolStripMenuItem.Visible = false;
                readHistoryToolStripMenuItem.Visible = false;
                refreshStatusToolStripMenuItem.Visible = false;

                // In this branch a single selected item cannot be a UAItem, so the cast yields an
                // EVirtualItem. Edit is offered only for exactly one such item that is not a
                // bridge; two items, or one bridge, hide it.
                if (items.Count == 1 && !((items.First() as EVirtualItem).IsBridge))
                {
                    editToolStripMenuItem.Visible = true;
                }
                else
                    editToolStripMenuItem.Visible = false;
            }
        }

        /// <summary>
        /// Lets the button and the start menu entry share one code path, so both pass the same
        /// sender and event arguments.
        /// </summary>
        private void btn_Start_Click(object sender, EventArgs e)
        {
            startToolstripmenuitem_Click(sender, e);
        }

        /// <summary>
        /// Sorts m_virtualItemList by the clicked column, using values fetched from
        /// ServerManager.GetItemInformation on each comparison. For example, with SortColumn 5,
        /// clicking column 3 gives column 3 ascending; clicking 3 again gives descending, and a
        /// third click gives ascending again.
        /// </summary>
        private void lv_VirtualBridge_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            //Do column sorting when column is clicked
            //Set appropriate sorting
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                // Clicking the current sort column only flips the direction; the column stays the
                // same.
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                    lvwColumnSorter.Order = SortOrder.Descending;
                else
                    lvwColumnSorter.Order = SortOrder.Ascending;
            }
            else
            {
                // A new column always starts ascending, whatever the direction of the previous
                // column.
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // Each case sorts ascending by comparing item1 to item2, and sorts descending by
            // swapping the two arguments instead of reversing the list afterwards.
            switch (lvwColumnSorter.SortColumn)
            {
                // Column 0 leaves the list order as it is, though the sorter state above has still
                // been updated.
                case 0:
                    break;
                // BridgeState is compared as its ToString text, so the order follows the
                // alphabetical order of the names, not any underlying numeric value.
                case 1:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).BridgeState.ToString()).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).BridgeState.ToString()));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).BridgeState.ToString()).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).BridgeState.ToString()));
                    break;

                // Trigger is also compared by its string form, the same way as column 1.
                case 2:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).Trigger.ToString()).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).Trigger.ToString()));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).Trigger.ToString()).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).Trigger.ToString()));
                    break;

                // Columns 3 through 10 compare the computer, server, item ID and name fields
                // directly with their own CompareTo.
                case 3:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).SourceComputer).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceComputer));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).SourceComputer).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceComputer));
                    break;

                case 4:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).DestinationComputer).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationComputer));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).DestinationComputer).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationComputer));
                    break;

                case 5:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).SourceServer).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceServer));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).SourceServer).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceServer));
                    break;

                // Column 6 sorts by DestinationServer; column 22 below uses the same key.
                case 6:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).DestinationServer).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationServer));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).DestinationServer).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationServer));
                    break;

                case 7:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).SourceItemID).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceItemID));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).SourceItemID).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceItemID));
                    break;

                case 8:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).DestinationItemID).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationItemID));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).DestinationItemID).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationItemID));
                    break;

                case 9:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).SourceName).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceName));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).SourceName).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceName));
                    break;

                case 10:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).DestinationName).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationName));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).DestinationName).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationName));
                    break;

                // Columns 11 to 19 compare values, timestamps, qualities, update rate and data
                // types with each property's own CompareTo, so the order follows those types'
                // ordering rules.
                case 11:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).SourceValue).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceValue));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).SourceValue).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceValue));
                    break;

                case 12:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).DestinationValue).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationValue));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).DestinationValue).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationValue));
                    break;

                case 13:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).SourceTimeStamp).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceTimeStamp));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).SourceTimeStamp).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceTimeStamp));
                    break;

                case 14:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).DestinationTimeStamp).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationTimeStamp));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).DestinationTimeStamp).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationTimeStamp));
                    break;

                case 15:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).SourceQuality).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceQuality));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).SourceQuality).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceQuality));
                    break;

                case 16:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).DestinationQuality).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationQuality));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).DestinationQuality).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationQuality));
                    break;

                case 17:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).UpdateRate).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).UpdateRate));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).UpdateRate).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).UpdateRate));
                    break;

                case 18:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).SourceDatatype).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceDatatype));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).SourceDatatype).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceDatatype));
                    break;

                case 19:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).DestinationDatatype).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationDatatype));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).DestinationDatatype).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationDatatype));
                    break;

                // Enabled and Paused are compared with their own CompareTo. If they are booleans,
                // ascending puts false before true.
                case 20:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).Enabled).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).Enabled));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).Enabled).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).Enabled));
                    break;

                case 21:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).Paused).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).Paused));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).Paused).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).Paused));
                    break;                

                // Uses DestinationServer, the same key as column 6, so both columns give the same
                // order.
                case 22:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).DestinationServer).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationServer));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).DestinationServer).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationServer));
                    break;

                // BufferQueueSize is compared directly. If it is numeric, the order is numeric,
                // unlike the text order used for columns 1 and 2.
                case 23:
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item1 as UAItem).BufferQueueSize).CompareTo(ServerManager.GetItemInformation(item2 as UAItem).BufferQueueSize));
                    else
                        m_virtualItemList.Sort((item1, item2) => (ServerManager.GetItemInformation(item2 as UAItem).BufferQueueSize).CompareTo(ServerManager.GetItemInformation(item1 as UAItem).BufferQueueSize));
                    break;

            }
            // Set after every header click, including column 0 and any column with no matching
            // case, where the list order does not change.
            updaterecieved = true;
        }
    }
}
