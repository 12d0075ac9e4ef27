/*
 * Renders item status into list view rows and handles a set of MainForm menu, list view and
 * virtual-list events. The two SetListviewIcons overloads set a row's image index, the status
 * glyph in column 1, the watchdog glyph in column 2 and the text colours, working from the item's
 * connection state and data quality. The CSV cache handlers back a virtual ListView from the
 * per-control item lists in m_Listviews, building rows on demand. The remaining handlers open
 * dialogs, build an SQL archive server setup on disk before reloading servers, and keep
 * lbl_RowCount in step with the selected tab or list, marshalling onto the UI thread when called
 * from elsewhere.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Linq;
using System.Media;
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;
using Debugging;
using ExpertModals;
using ExpertModals.Modals;
using Expert_Server_Configuration;
using Resources;
using static Resources.DataTransferEngine;
using Resources.InterProcess;
using Resources.Modals;
using VelraVo;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        #region - Configurator Methods
        /// <summary>
        /// Sets the status icons and colours of a list view row for the given item.
        /// </summary>
        private void SetListviewIcons(EItem item, ListViewItem lvi)
        {
            // bItemconnected is set only for Synchronous, Asynchronous and ManualPoll, and decides
            // both the first image choice and whether the watchdog glyph may turn red;
            // bDisconnected is set only for Disconnected and triggers the early return further
            // down.
            bool bItemconnected = false;
            bool bDisconnected = false;
            // The watchdog glyph is a character in the WingDings font; XMLItem rows use a
            // different character from all other item types.
            string watchdogchar = '%'.ToString();
            if (item is XMLItem) watchdogchar = '2'.ToString();
            // Each state sets the font, glyph and colour of column 1; the glyph column is left out
            // of every later recolouring loop, so this colour survives.
            switch (item.State)
            {
                case EItem.ItemState.Synchronous:
                    bItemconnected = true;
                    // Unlike the other states, Synchronous draws its warning glyph in the Arial
                    // Narrow font rather than WingDings, so the font must change along with the
                    // text.
                    lvi.SubItems[1].Font = WingDings.ArielNarrowFont;
                    lvi.SubItems[1].Text = WingDings.WarningChar;
                    lvi.SubItems[1].ForeColor = Color.DarkGoldenrod;
                    break;
                case EItem.ItemState.Asynchronous:
                    bItemconnected = true;
                    lvi.SubItems[1].Font = WingDings.WingDingsFont;
                    lvi.SubItems[1].Text = WingDings.CheckmarkChar;
                    lvi.SubItems[1].ForeColor = Color.Green;
                    break;
                case EItem.ItemState.ManualPoll:
                    bItemconnected = true;
                    lvi.SubItems[1].Font = WingDings.WingDingsFont;
                    lvi.SubItems[1].Text = WingDings.HandChar;
                    lvi.SubItems[1].ForeColor = Color.Black;
                    // Writes into column 10, so the row must already have at least eleven subitems
                    // or the collection indexer throws.
                    lvi.SubItems[10].Text = "Manual Poll";
                    break;
                case EItem.ItemState.Disconnected:
                    bItemconnected = false;
                    bDisconnected = true;
                    lvi.SubItems[1].Font = WingDings.WingDingsFont;
                    lvi.SubItems[1].Text = WingDings.FailChar;
                    lvi.SubItems[1].ForeColor = Color.Red;
                    // Greys every column except the glyph column, so only the red fail glyph stays
                    // coloured on a disconnected row.
                    for (int i = 0; i < lvi.SubItems.Count; i++)
                    {
                        if (i != 1)
                            lvi.SubItems[i].ForeColor = SystemColors.GrayText;
                    }
                    // Column 9 gets its text only here; because Disconnected returns before the
                    // quality pass, this text and the grey colouring are what the user finally
                    // sees.
                    lvi.SubItems[9].Text = "Disconnected (Last known value)";
                    break;
                case EItem.ItemState.Fail:
                    bItemconnected = false;
                    lvi.SubItems[1].Font = WingDings.WingDingsFont;
                    lvi.SubItems[1].Text = WingDings.FailChar;
                    lvi.SubItems[1].ForeColor = Color.Red;
                    break;
                // Any other state sets image 11, but bItemconnected stays false, so the else
                // branch below replaces that index straight away.
                default:
                    lvi.ImageIndex = 11;
                    break;
            }
            // This image choice is provisional: every row that does not return early gets its
            // image set again by the quality pass, so in practice it lasts only for Disconnected
            // rows.
            if (bItemconnected)
            {
                if (item.Properties.Writeable)
                    lvi.ImageIndex = 27;
                else
                    lvi.ImageIndex = 11;
            }
            else
            {
                // A UAItem with a formula takes priority over the writeable check; the same
                // three-way order (formula, writeable, read-only) is repeated in the quality pass.
                if (item is UAItem uaI && uaI.HasFormula())
                    lvi.ImageIndex = 54;
                else if (item.Properties.Writeable)
                    lvi.ImageIndex = 32;
                else
                    lvi.ImageIndex = 31;
                // Disconnected rows stop here, leaving column 2 and the greyed text untouched by
                // the watchdog and quality logic below.
                if (bDisconnected)
                    return;
            }
            // Servers whose URL ends in "/redundancy" (case-insensitive) show the remote watchdog
            // state; for items that are not UAItem the null-conditional gives null, the ?? turns
            // it into false, and the cell is cleared.
            if (item.Server.Url.EndsWith("/redundancy", StringComparison.OrdinalIgnoreCase))
            {
                if ((item as UAItem)?.RemoteWatchdog.Active ?? false)
                {
                    lvi.SubItems[2].Font = WingDings.WingDingsFont;
                    lvi.SubItems[2].Text = watchdogchar;
                    lvi.SubItems[2].ForeColor = Color.Black;
                }
                else
                {
                    lvi.SubItems[2].Text = "";
                }
            }
            else if (item.Watchdog.Triggers != null || item.Watchdog.Actions != null)
            {
                // A watchdog counts as configured when either Triggers or Actions is non-null.
                // Connected rows show the glyph black when active and grey when inactive; rows in
                // Fail or an unlisted state show it red whatever the watchdog's activity.
                if (bItemconnected)
                {
                    if (item.Watchdog.Active)
                    {
                        lvi.SubItems[2].Font = WingDings.WingDingsFont;
                        lvi.SubItems[2].Text = watchdogchar;
                        lvi.SubItems[2].ForeColor = Color.Black;
                    }
                    else
                    {
                        lvi.SubItems[2].Font = WingDings.WingDingsFont;
                        lvi.SubItems[2].Text = watchdogchar;
                        lvi.SubItems[2].ForeColor = Color.Gray;
                    }
                }
                else
                {
                    lvi.SubItems[2].Font = WingDings.WingDingsFont;
                    lvi.SubItems[2].Text = watchdogchar;
                    lvi.SubItems[2].ForeColor = Color.Red;
                }
            }
            else
            {
                // Only the text is cleared; the font set by an earlier call is left as it was.
                lvi.SubItems[2].Text = "";
            }

            // Final pass: the quality description alone picks between the good and bad image of
            // the row's category and sets bBadItem. For example, a writeable item of Good quality
            // gets 27, otherwise 32; a read-only item gets 11 or 31.
            bool bBadItem = false;
            if (item is UAItem t && t.HasFormula())
            {
                if (item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Good)
                {
                    lvi.ImageIndex = 55;
                    bBadItem = false;
                }
                else
                {
                    lvi.ImageIndex = 54;
                    bBadItem = true;
                }
            }
            else if (item.Properties.Writeable)
            {
                if (item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Good)
                {
                    lvi.ImageIndex = 27;
                    bBadItem = false;
                }
                else
                {
                    lvi.ImageIndex = 32;
                    bBadItem = true;
                }
            }
            else
            {
                if (item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Good)
                {
                    lvi.ImageIndex = 11;
                    bBadItem = false;
                }
                else
                {
                    lvi.ImageIndex = 31;
                    bBadItem = true;
                }
            }
            // Recolours every column except the glyph (1) and watchdog (2) columns, so a Fail row
            // with Good quality still ends up with black text.
            for (int i = 0; i < lvi.SubItems.Count; i++)
            {
                if (i != 2 && i != 1)
                    if (bBadItem)
                        lvi.SubItems[i].ForeColor = Color.Red;
                    else
                        lvi.SubItems[i].ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Sets the status icons and colours of a list view row for the given virtual item.
        /// </summary>
        private void SetListviewIcons(EVirtualItem item, ListViewItem lvi)
        {
            // The virtual-item overload always uses the same watchdog character; it has no XMLItem
            // case.
            string watchdogchar = '%'.ToString();
            // Items with a destination are bridges or pulls and take their icons from bridge state
            // and status; items without one are calculations and use the EItem state with images
            // 54 and 55.
            if (item.DestinationItem != null)
            {
                // A null row returns before anything is drawn, including the watchdog column at
                // the end.
                if (lvi == null) return;
                bool bpull = false;
                // SQL, CSV and XML destinations count as pulls and always use the 43/44 icon pair,
                // whatever IsBridge or bBridgewithoutCalculator says.
                if (item.DestinationItem is SQLItem || item.DestinationItem is CSVItem || item.DestinationItem is XMLItem) bpull = true;
                // ManualPoll bypasses bridge state and status entirely; only the image and the
                // hand glyph change, and text colours are left alone.
                if (item.State == EItem.ItemState.ManualPoll)
                {
                    if (bpull)
                        lvi.ImageIndex = 43;
                    else
                        lvi.ImageIndex = 20;
                    lvi.SubItems[1].Font = WingDings.WingDingsFont;
                    lvi.SubItems[1].Text = WingDings.HandChar;
                    lvi.SubItems[1].ForeColor = Color.Black;
                }
                else
                {
                    // The connection state chooses the image from the pull, bridge or non-bridge
                    // set; a BridgeState outside these four cases leaves the row unchanged. Text
                    // colours are not touched in this switch.
                    switch (item.BridgeState)
                    {
                        case EVirtualItem.eBridgeState.BothConnected:
                            if (bpull)
                                lvi.ImageIndex = 43;
                            else if (item.IsBridge)
                                lvi.ImageIndex = 20;
                            else
                                lvi.ImageIndex = 53;
                            lvi.SubItems[1].Font = WingDings.WingDingsFont;
                            lvi.SubItems[1].Text = WingDings.CheckmarkChar;
                            lvi.SubItems[1].ForeColor = Color.Green;
                            break;
                        case EVirtualItem.eBridgeState.SourceDisconnected:
                            if (bpull)
                                lvi.ImageIndex = 44;
                            else if (item.IsBridge)
                                lvi.ImageIndex = 22;
                            else
                                lvi.ImageIndex = 51;
                            lvi.SubItems[1].Font = WingDings.WingDingsFont;
                            lvi.SubItems[1].Text = WingDings.FailChar;
                            lvi.SubItems[1].ForeColor = Color.Red;
                            break;
                        case EVirtualItem.eBridgeState.DestinationDisconnected:
                            if (bpull)
                                lvi.ImageIndex = 44;
                            else if (item.IsBridge)
                                lvi.ImageIndex = 21;
                            else
                                lvi.ImageIndex = 52;
                            lvi.SubItems[1].Font = WingDings.WingDingsFont;
                            lvi.SubItems[1].Text = WingDings.FailChar;
                            lvi.SubItems[1].ForeColor = Color.Red;
                            break;
                        case EVirtualItem.eBridgeState.BothDisconnected:
                            if (bpull)
                                lvi.ImageIndex = 44;
                            else if (item.IsBridge)
                                lvi.ImageIndex = 23;
                            else
                                lvi.ImageIndex = 50;
                            lvi.SubItems[1].Font = WingDings.WingDingsFont;
                            lvi.SubItems[1].Text = WingDings.FailChar;
                            lvi.SubItems[1].ForeColor = Color.Red;
                            break;
                    }

                    // Only when both ends are connected does BridgeStatus (quality on each side)
                    // override the image, glyph and text colours. The choice here uses
                    // bBridgewithoutCalculator instead of IsBridge. For example, BothConnected
                    // with IsBridge true, bBridgewithoutCalculator false and GoodGood first sets
                    // 20 and then replaces it with 53.
                    if (item.BridgeState == EVirtualItem.eBridgeState.BothConnected)
                    {
                        switch (item.BridgeStatus)
                        {
                            case EVirtualItem.eBridgeStatus.GoodGood:
                                if (bpull)
                                    lvi.ImageIndex = 43;
                                else if (item.bBridgewithoutCalculator)
                                    lvi.ImageIndex = 20;
                                else
                                    lvi.ImageIndex = 53;
                                lvi.SubItems[1].Font = WingDings.WingDingsFont;
                                lvi.SubItems[1].Text = WingDings.CheckmarkChar;
                                lvi.SubItems[1].ForeColor = Color.Green;
                                // Restores black text on every column but the glyph, so red left
                                // by an earlier bad status is cleared once both sides are good
                                // again.
                                for (int i = 0; i < lvi.SubItems.Count; i++)
                                {
                                    if (i != 1)
                                        lvi.SubItems[i].ForeColor = Color.Black;
                                }
                                break;
                            // GoodBad reuses the DestinationDisconnected icons (21/52) and BadGood
                            // the SourceDisconnected icons (22/51), shown with an amber warning
                            // glyph and red text.
                            case EVirtualItem.eBridgeStatus.GoodBad:
                                if (bpull)
                                    lvi.ImageIndex = 44;
                                else if (item.bBridgewithoutCalculator)
                                    lvi.ImageIndex = 21;
                                else
                                    lvi.ImageIndex = 52;
                                lvi.SubItems[1].Font = WingDings.ArielNarrowFont;
                                lvi.SubItems[1].Text = WingDings.WarningChar;
                                lvi.SubItems[1].ForeColor = Color.DarkGoldenrod;
                                for (int i = 0; i < lvi.SubItems.Count; i++)
                                {
                                    if (i != 1)
                                        lvi.SubItems[i].ForeColor = Color.Red;
                                }
                                break;
                            case EVirtualItem.eBridgeStatus.BadGood:
                                if (bpull)
                                    lvi.ImageIndex = 44;
                                else if (item.bBridgewithoutCalculator)
                                    lvi.ImageIndex = 22;
                                else
                                    lvi.ImageIndex = 51;
                                lvi.SubItems[1].Font = WingDings.ArielNarrowFont;
                                lvi.SubItems[1].Text = WingDings.WarningChar;
                                lvi.SubItems[1].ForeColor = Color.DarkGoldenrod;
                                for (int i = 0; i < lvi.SubItems.Count; i++)
                                {
                                    if (i != 1)
                                        lvi.SubItems[i].ForeColor = Color.Red;
                                }
                                break;
                            // BadBad, like the default case below, uses the same icons as
                            // BothDisconnected, a red fail glyph and red text on every column but
                            // the glyph.
                            case EVirtualItem.eBridgeStatus.BadBad:
                                if (bpull)
                                    lvi.ImageIndex = 44;
                                else if (item.bBridgewithoutCalculator)
                                    lvi.ImageIndex = 23;
                                else
                                    lvi.ImageIndex = 50;
                                lvi.SubItems[1].Font = WingDings.WingDingsFont;
                                lvi.SubItems[1].Text = WingDings.FailChar;
                                lvi.SubItems[1].ForeColor = Color.Red;
                                for (int i = 0; i < lvi.SubItems.Count; i++)
                                {
                                    if (i != 1)
                                        lvi.SubItems[i].ForeColor = Color.Red;
                                }
                                break;
                            default:
                                if (bpull)
                                    lvi.ImageIndex = 44;
                                else if (item.bBridgewithoutCalculator)
                                    lvi.ImageIndex = 23;
                                else
                                    lvi.ImageIndex = 50;
                                lvi.SubItems[1].Font = WingDings.WingDingsFont;
                                lvi.SubItems[1].Text = WingDings.FailChar;
                                lvi.SubItems[1].ForeColor = Color.Red;
                                for (int i = 0; i < lvi.SubItems.Count; i++)
                                {
                                    if (i != 1)
                                        lvi.SubItems[i].ForeColor = Color.Red;
                                }
                                break;
                        }
                    }
                }

            }
            else
            {
                // Calculation items without a destination show image 55 for the connected states
                // and 54 for Disconnected and Fail; the glyphs match the EItem overload.
                if (lvi != null)
                {
                    switch (item.State)
                    {
                        case EItem.ItemState.Synchronous:
                            lvi.ImageIndex = 55;
                            lvi.SubItems[1].Font = WingDings.ArielNarrowFont;
                            lvi.SubItems[1].Text = WingDings.WarningChar;
                            lvi.SubItems[1].ForeColor = Color.DarkGoldenrod;
                            break;
                        case EItem.ItemState.Asynchronous:
                            lvi.ImageIndex = 55;
                            lvi.SubItems[1].Font = WingDings.WingDingsFont;
                            lvi.SubItems[1].Text = WingDings.CheckmarkChar;
                            lvi.SubItems[1].ForeColor = Color.Green;
                            break;
                        case EItem.ItemState.ManualPoll:
                            lvi.ImageIndex = 55;
                            lvi.SubItems[1].Font = WingDings.WingDingsFont;
                            lvi.SubItems[1].Text = WingDings.HandChar;
                            lvi.SubItems[1].ForeColor = Color.Black;
                            break;
                        case EItem.ItemState.Disconnected:
                            lvi.ImageIndex = 54;
                            lvi.SubItems[1].Font = WingDings.WingDingsFont;
                            lvi.SubItems[1].Text = WingDings.FailChar;
                            lvi.SubItems[1].ForeColor = Color.Red;
                            break;
                        case EItem.ItemState.Fail:
                            lvi.ImageIndex = 54;
                            lvi.SubItems[1].Font = WingDings.WingDingsFont;
                            lvi.SubItems[1].Text = WingDings.FailChar;
                            lvi.SubItems[1].ForeColor = Color.Red;
                            break;
                    }

                    // For Asynchronous items, the raw quality byte then replaces the image and
                    // sets the text colours.
                    if (item.State == EItem.ItemState.Asynchronous || item.State == EItem.ItemState.Asynchronous)
                    {
                        bool bBadItem = false;
                        // A quality value from 192 to 255 counts as good. For example, 192 gives
                        // image 55 with black text, and 64 gives image 54 with red text; the zero
                        // check is already covered by the lower bound.
                        if (item.Properties.GetQuality() != 0 && item.Properties.GetQuality() >= (byte)192 && item.Properties.GetQuality() <= (byte)255)
                        {
                            lvi.ImageIndex = 55;
                            bBadItem = false;
                        }
                        else
                        {
                            lvi.ImageIndex = 54;
                            bBadItem = true;
                        }
                        for (int i = 0; i < lvi.SubItems.Count; i++)
                        {
                            if (i != 2 && i != 1)
                                if (bBadItem)
                                {
                                    lvi.SubItems[i].ForeColor = Color.Red;
                                }
                                else
                                {
                                    lvi.SubItems[i].ForeColor = Color.Black;
                                }
                        }
                    }
                }
            }

            // Column 2 is refreshed for every virtual item that has a row, whichever branch ran above.
            if (lvi == null) return;
            // Same watchdog rules as the EItem overload, except there is no red case for
            // unconnected items and no redundancy-server branch.
            if (item.Watchdog.Triggers != null || item.Watchdog.Actions != null)
            {
                if (item.Watchdog.Active)
                {
                    lvi.SubItems[2].Font = WingDings.WingDingsFont;
                    lvi.SubItems[2].Text = watchdogchar;
                    lvi.SubItems[2].ForeColor = Color.Black;
                }
                else
                {
                    lvi.SubItems[2].Font = WingDings.WingDingsFont;
                    lvi.SubItems[2].Text = watchdogchar;
                    lvi.SubItems[2].ForeColor = Color.Gray;
                }
            }
            else
            {
                lvi.SubItems[2].Text = "";
            }
        }

        #endregion

        #region - CSV Cache Events

        /// <summary>
        /// Search in the virtual list: both the search text and UserFriendlyName are lowercased and
        /// matched as substrings. FindIndex scans from StartIndex to the end of the list without
        /// wrapping; when nothing matches, e.Index is left unchanged.
        /// </summary>
        private void lv_SearchForCSVCacheVirtualListViewItem(object sender, SearchForVirtualItemEventArgs e)
        {
            string searchtext = e.Text.ToLower();
            // m_Listviews maps each ListView to the list that backs it, so a list index is also
            // the row index of the virtual list.
            List<EItem> items = m_Listviews[sender as ListView];
            int itemfoundindex = items.FindIndex(e.StartIndex, i => i.UserFriendlyName.ToLower().Contains(searchtext));
            if (itemfoundindex != -1)
                e.Index = itemfoundindex;
        }

        /// <summary>
        /// A fresh row is built every time the virtual ListView asks for one; an entry that is not
        /// an EVirtualItem becomes null through the as cast, and the builder then returns null.
        /// </summary>
        private void lv_RetrieveCSVCacheVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            List<EItem> items = m_Listviews[sender as ListView];
            ListViewItem lv = CreateVirtualListViewCacheItem(items[e.ItemIndex] as EVirtualItem);
            e.Item = lv;
        }

        /// <summary>
        /// Retrieves info for drawing the virtual items in the list view
        /// </summary>
        private ListViewItem CreateVirtualListViewCacheItem(EVirtualItem vItem)
        {
            // Builds three columns in order: the friendly name, the original formula expression,
            // and the name of the value's data type.
            if (vItem == null) return null;
            ListViewItem lvi = new ListViewItem();
            lvi.Text = vItem.UserFriendlyName;
            // Each cell gets a Name, so callers can find subitems by key as well as by position.
            lvi.Name = "Name";

            ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
            subItem.Text = vItem.OriginalExpression;
            subItem.Name = "Formula";
            lvi.SubItems.Add(subItem);

            subItem = new ListViewItem.ListViewSubItem();
            subItem.Text = vItem.Properties.DataType.Name;
            subItem.Name = "Data Type";
            lvi.SubItems.Add(subItem);
            return lvi;
        }
        #endregion

        #region - Toolbar Menu

        #region - Tools

        /// <summary>
        /// Opens the calculation editor for the first EVirtualServer in m_ResourceList, then
        /// reloads the cache from that tab's list; when there is no virtual server, nothing
        /// happens.
        /// </summary>
        private void expertTabControlToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EVirtualServer vserver = m_ResourceList.FirstOrDefault(t => t is EVirtualServer) as EVirtualServer;
            if (vserver != null)
            {
                TabPage csvTab = GetTabFromDataPoolCSVFile(vserver);

                // The dialog gets DataPool.SaveCSVCacheItems as its save delegate, so saving
                // happens from inside the modal dialog.
                ExpertTabView def = new ExpertTabView(csvTab, "Server Calculations") { delSaveItems = DataPool.SaveCSVCacheItems };
                // Aligns the dialog's right edge with the form's right edge, just below the menu
                // strip. For example, form X=100 and Width=800 with a dialog 300 wide gives X=600.
                def.Location = new Point(Location.X + Width - def.Width, Location.Y + MenuStrip.Height);
                def.ShowDialog();

                // The item references are copied into a new list before being handed to
                // AddNewCalculationItemsToCache.
                List<EItem> olditems = new List<EItem>();
                try
                {
                    // Expects the tab's first control to be the ListView registered in
                    // m_Listviews; if that lookup throws, the error is logged and the list
                    // collected so far is still passed on.
                    ListView l = csvTab.Controls[0] as ListView;
                    List<EItem> listviewitems = m_Listviews[l];
                    foreach (EItem i in listviewitems)
                    {
                        olditems.Add(i);
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("18082901 - There was a problem trying to get the list of virutalitems for the server");
                }

                AddNewCalculationItemsToCache(olditems, true);
            }
        }

        #endregion



        #endregion

        #region - Events

        private void clearMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only clears when the first control in Panel2 is the VelraVo message view; any other
            // control is left alone.
            Control c = spMainContainer.Panel2.Controls[0];
            if (c is VelraVo.VelraVo velraVo)
            {
                velraVo.ClearMessages();
            }

        }

        /// <summary>
        /// Finds the ServerTab whose TabPage is the selected tab; when none matches (for example, a
        /// built-in tab), nothing happens. The tab is closed before its server is removed from the
        /// configuration.
        /// </summary>
        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TabPage selectedtab = tabcrtl_ListviewTabs.SelectedTab;
            ServerTab currenttab = m_UAServers.Keys.ToList().FirstOrDefault(b => b.TabPage == selectedtab);
            if (currenttab == null) return;
            CloseUAServerTab(currenttab);
            DeleteUAServerFromConfig(currenttab.ServerCreator);
        }

        private void TSMI_EmailConfiguration_Click(object sender, EventArgs e)
        {

        }
        #endregion

        #region - File menu
        /// <summary>
        /// Needs the new archiving option. On OK it builds an MSSQL archive server from the
        /// dialog's choices, reads its table definitions, writes them as files, reloads servers,
        /// then finds or creates the archive tab and pushes the options into it.
        /// </summary>
        private void connectToSQLDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!ExpertConfiguration.Options.UseNewArchiving)
            {
                CustomMessageBox.CustomShowDialog("This feature isn't available with old archiving.  Turn on new archiving in the options menu.");
                return;
            }
            SQLArchive sqlform = new SQLArchive(SQLArchive.SQLTYPE.MSSQL, false);
            var dialogResult = sqlform.ShowDialog();
            if (dialogResult == DialogResult.OK)
            {
                var server = new SQLArchiveServer(sqlform.m_ChoosenSQLServer.Parent, sqlform.m_ChoosenSQLServer.SQLServerName, sqlform.m_ChoosenSQLServer.DatabaseName,
sqlform.m_ChoosenSQLServer.TableName, false);

                server.SetUpTableOptions(sqlform.m_ChoosenSQLServer.bRealTimeTable, sqlform.m_ChoosenSQLServer.bHistoricalTable, sqlform.m_ChoosenSQLServer.bAliasTable,
                    sqlform.m_ChoosenSQLServer.bHistoricalExcelFriendly,
                                            sqlform.m_ChoosenSQLServer.ItemTimeChoice, sqlform.m_ChoosenSQLServer.ItemLocalChoice, sqlform.m_ChoosenSQLServer.ValueColumnSize,
                                            sqlform.m_ChoosenSQLServer.bReplaceNullValues, sqlform.m_ChoosenSQLServer.bTimeStampChoiceSource);
                try
                {
                    // Authentication is first applied with no service directory, before Connect;
                    // any exception is ignored and the flow continues.
                    server.SetAuthentication(sqlform.m_ChoosenSQLServer.GetCredentials(), null);
                }
                catch (Exception ex)
                {
                }

                List<EVirtualItem> itemsfound = new List<EVirtualItem>();

                server.Connect();
                // LoadFromSQL returns file names mapped to XML documents, which CreateServerSetup
                // writes straight to disk; the connection is closed before the files are written.
                var tablesfound = server.LoadFromSQL();
                server.Disconnect();
                CreateServerSetup("OPC Expert Archive Server", tablesfound);

                //reload the DataPool Resources, this will allow us to see the new server
                LoadUAServers();


                // Reuses an existing archive ServerTab when one exists, and creates one otherwise.
                ServerTab serverTab = CheckIfServerSetupExists(UAServerCreator.ServerType.Archive);
                if (serverTab == null)
                {
                    serverTab = CreateArchiveControl();
                }

                try
                {
                    // Authentication is applied again, now with the tab's ServiceDirectory, which
                    // exists only once the tab has been found or created.
                    server.SetAuthentication(sqlform.m_ChoosenSQLServer.GetCredentials(), serverTab.ServerCreator.ServiceDirectory);
                }
                catch (Exception ex)
                {
                }
                AddItemsToServerTab(UAServerCreator.ServerType.Archive, itemsfound);

                (serverTab.ServerCreator.VirtualServer.Options as VirtualServerOptions).Buffer.Enabled = true;
                // Options are pushed in two steps: first the virtual server's options with the
                // buffer just enabled, then the SQL archive server's own.
                serverTab.UpdateOptions(serverTab.ServerCreator.VirtualServer);
                serverTab.UpdateOptions(server);
            }
        }

        /// <summary>
        /// Creates the server folder under ExpertResourcesFolder (nothing happens if it already
        /// exists) and saves each document under its key as the file name, overwriting any file of
        /// the same name.
        /// </summary>
        private void CreateServerSetup(string servername, Dictionary<string, XDocument> xmlfiles)
        {
            string serverfolder = Path.Combine(ExpertResourcesFolder, servername);
            Directory.CreateDirectory(serverfolder);
            foreach (KeyValuePair<string, XDocument> xmlfile in xmlfiles)
            {
                string filepath = Path.Combine(serverfolder, xmlfile.Key);
                xmlfile.Value.Save(filepath);
            }
        }


        #endregion

        #region - Misc Events

        private void MainForm_DragOver(object sender, DragEventArgs e)
        {
        }

        private void cleanSystemTrayToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs the phantom tray icon removal from the shared CommonInterfaces helper.
        /// </summary>
        private void testToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CommonInterfaces.CleanSystemTray.RemovePhantomIcons();
        }


        /// <summary>
        /// The generator is given the form's logging delegates and the UaServices collection before
        /// it is shown modally; the using block disposes it afterwards, and any exception is
        /// logged.
        /// </summary>
        private void certificateGeneratorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                using (CertificateGenerator certificateGenerator = new CertificateGenerator())
                {
                    certificateGenerator.WriteEventLog = WriteEventLog;
                    certificateGenerator.WriteEventError = WriteEventError;
                    certificateGenerator.Servers = UaServices;

                    certificateGenerator.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }


        /// <summary>
        /// Passes the program start time, version and this form to the dialog, and shows it modally
        /// owned by this form; setup errors are logged with the full exception text.
        /// </summary>
        private void systemInformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                using (SystemInformationDialog systemInformationDialog = new SystemInformationDialog(Program.StartTime, Program.Version, this))
                {
                    systemInformationDialog.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(
                    $"An error occurred during {nameof(SystemInformationDialog)} initialization. Error: {ex}");
            }
        }

        #endregion

        #region - List view events
        /// <summary>
        /// Passing the ListView itself makes the label show selection-based text.
        /// </summary>
        private void lvRealTimeItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            Updatelbl_RowCount(sender);
        }

        /// <summary>
        /// Leaving the tab control recomputes the count from the data behind the selected tab
        /// instead of from a selection.
        /// </summary>
        private void tabcrtl_ListviewTabs_Leave(object sender, EventArgs e)
        {
            UpdateRowCount();
        }

        /// <summary>
        /// Keeps the label just left of the right tree: X = form width − tree width − label width −
        /// 30. For example, 1200 − 300 − 120 − 30 gives 750.
        /// </summary>
        private void tvRightTree_SizeChanged(object sender, EventArgs e)
        {
            lbl_RowCount.Location = new Point(Size.Width - tvRightTree.Size.Width - lbl_RowCount.Size.Width - 30, lbl_RowCount.Location.Y);
        }

        /// <summary>
        /// Invoke runs the same method on the UI thread and blocks the caller until it finishes.
        /// The count comes from the realtime items list, from the number of AEServer resources, or
        /// from the input items of the matching ServerTab; with no match the label is left
        /// unchanged.
        /// </summary>
        private void UpdateRowCount()
        {
            if (tabcrtl_ListviewTabs.InvokeRequired)
            {
                tabcrtl_ListviewTabs.Invoke((MethodInvoker)delegate ()
                {
                    UpdateRowCount();
                });
            }
            else
            {
                try
                {
                    if (tabcrtl_ListviewTabs.SelectedTab == tab_ListViewItems)
                    {
                        Updatelbl_RowCount(m_Listviews[lvRealTimeItems].Count());
                    }
                    else if (tabcrtl_ListviewTabs.SelectedTab == tab_ListViewAEItems)
                    {
                        Updatelbl_RowCount(m_ResourceList.Where(x => x is AEServer).ToList().Count());
                    }
                    else
                    {
                        TabPage selectedtab = tabcrtl_ListviewTabs.SelectedTab;
                        ServerTab currenttab = null;
                        currenttab = m_UAServers.Keys.ToList().FirstOrDefault(b => b.TabPage == selectedtab);
                        if (currenttab != null)
                        {
                            Updatelbl_RowCount(currenttab.ReturnInputItems().Count());
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError(ex);
                }
            }
        }

        /// <summary>
        /// Accepts a ListView, a string or an int, each handled in turn below; any other value,
        /// including null, clears the label.
        /// </summary>
        private void Updatelbl_RowCount(object sender)
        {
            if (lbl_RowCount.InvokeRequired)
            {
                lbl_RowCount.Invoke((MethodInvoker)delegate ()
                {
                    Updatelbl_RowCount(sender);
                });
            }
            else
            {
                ListView lv = sender as ListView;
                if (lv != null)
                {
                    // One selection shows a 1-based position, so selected index 4 of 10 rows reads
                    // "Item 5 of 10". Several selections show their count, and no selection shows
                    // the total row count.
                    if (lv.SelectedIndices.Count == 1 && (lv.Items.Count != 0))
                    {
                        lbl_RowCount.Text = string.Format("Item {0} of {1}", lv.SelectedIndices[0] + 1, lv.Items.Count);
                    }
                    else if (lv.SelectedIndices.Count > 1 && (lv.Items.Count != 0))
                    {
                        lbl_RowCount.Text = String.Format("{0} Item Selected", lv.SelectedIndices.Count);
                    }
                    else if (lv.SelectedIndices.Count == 0)
                    {
                        lbl_RowCount.Text = string.Format("Item Count: {0}", lv.Items.Count);
                    }
                    else
                        lbl_RowCount.Text = "";
                }
                else
                {
                    string s = sender as string;
                    if (s != null) lbl_RowCount.Text = s;
                    else
                    {
                        // A count of zero or below clears the label, whereas the ListView path
                        // shows "Item Count: 0".
                        if (sender is int i)
                        {
                            if (i > 0)
                                lbl_RowCount.Text = string.Format("Item Count: {0}", i);
                            else
                                lbl_RowCount.Text = "";
                        }
                        else
                            lbl_RowCount.Text = "";
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// The test form is shown without a modal loop and is not disposed here; only errors while
        /// creating or showing it are logged.
        /// </summary>
        private void TSMI_ResourceTestingTool_Click(object sender, EventArgs e)
        {
            try
            {
                ResourceTestForm resourceTestForm = new ResourceTestForm();
                resourceTestForm.Show();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(string.Format("An error occurred while opening the resource test form. Error: {0}", ex));
            }
        }

        private void hiddenServersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // On OK the left-tree node of the local computer is refreshed, reached through the
                // Nodes object stored in m_localcomputer.Tag.
                using (HiddenServers aboutDialog = new HiddenServers())
                {
                    var dialogResult = aboutDialog.ShowDialog();

                    if (dialogResult == DialogResult.OK)
                    {
                        RefreshNode(((m_localcomputer.Tag as Nodes).tnLeftTree));
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex);
            }
        }

        /// <summary>
        /// The records from the dialog are exported to the relative path "tempcsvfile.csv", which
        /// resolves against the process's current directory, and that same file is then loaded.
        /// </summary>
        private void customFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CustomControl nf = new CustomControl();
            if (nf.ShowDialog() == DialogResult.OK)
            {
                Excelxml.ExportToCSV(nf._recordsfound, "tempcsvfile.csv");
                LoadFile("tempcsvfile.csv");
            }
        }
    }
}
