/*
 * Turns virtual items into rows for the bridge list view and keeps those rows' status icons in
 * step with the state the forwarding server reports. CreateVirtualListViewCalculationItem names
 * every subitem it adds. SetListviewIcons reaches the cells it restyles one at a time by name,
 * never by position. Row images are looked up by key in IconLookup, which LoadIcons fills together
 * with the imIcons image list, so LoadIcons has to run before any icon is set.
 * ServerManager_PropertyChanged routes server property changes to messages, item loading,
 * status-label text and GUI refreshes.
 */
using Expert_Server_Configuration;
using Resources;
using Resources.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;



namespace UAForwardTab
{
    /// <summary>
    /// UserControl for the UA forwardability server tab.
    /// </summary>
    public partial class UAForwardTab : UserControl, ServerTab
    {
        /// <summary>
        /// Creates a virtual row listview item with the columns specified in the ref. listview.
        /// </summary>
        /// <param name="eItem">Item to represent on listview</param>
        /// <returns>ListviewItem for specified resource</returns>
        private ListViewItem CreateVirtualListViewCalculationItem(EVirtualItem eItem)
        {
            // Returns null for a null item. A bridge gets one subitem per header of
            // lv_VirtualBridge, matched on the header text, so its row follows whatever columns
            // the view has. Any other virtual item gets a fixed sequence of subitems whatever the
            // headers are. Live values, timestamps and qualities start blank here.
            if (eItem == null) return null;
            // The default constructor leaves the row text empty, and the bridge branch never sets
            // it.
            ListViewItem temp = new ListViewItem();

            if (eItem.IsBridge)
            {
                ListViewItem.ListViewSubItem nsi = new ListViewItem.ListViewSubItem();

                // Headers are matched by their exact display text. A header with no case below
                // adds no subitem, so each later subitem lands one column left of its own header.
                foreach (ColumnHeader ch in lv_VirtualBridge.Columns)
                {
                    switch (ch.Text)
                    {
                        // No subitem is added for Type. The row's own text is subitem 0 and sits
                        // under the first column, so the added subitems line up with the headers
                        // when Type is that first column.
                        case "Type":
                            break;
                        case "Status":
                            // Status starts blank and is not filled in here.
                            nsi = new ListViewItem.ListViewSubItem();
                            nsi.Text = "";
                            nsi.Name = "Status";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Direction":
                            nsi = new ListViewItem.ListViewSubItem();
                            // Direction shows the enum member's name.
                            nsi.Text = eItem.DataDirection.ToString();
                            nsi.Name = "Direction";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Alarm":
                            nsi = new ListViewItem.ListViewSubItem();

                            // The virtual item must be an EItem here, or the direct cast throws. A
                            // configured watchdog shows a '%' drawn in the WingDings font in
                            // black. Without one, the cell is blank.
                            if (((EItem)eItem).Watchdog.Configured)
                            {
                                nsi.Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                                // The '%' only makes sense together with the WingDings font set on
                                // the line above.
                                nsi.Text = '%'.ToString();
                                nsi.ForeColor = Color.Black;
                            }
                            else nsi.Text = "";
                            nsi.Name = "Alarm";
                            temp.SubItems.Add(nsi);
                            break;
                        // Both header texts fill the same SourceItem_Id subitem, so single-sided
                        // and two-sided column sets read the same cell.
                        case "Item ID":
                        case "Source Item ID":
                            nsi = new ListViewItem.ListViewSubItem();
                            // This needs at least one input item. A UAItem source shows its NodeId
                            // text. Anything else is treated as an EItem and shows its BrowsePath.
                            nsi.Text = (eItem.InputItems[0] is UAItem) ? (eItem.InputItems[0] as UAItem).Item.NodeId.ToString() : (eItem.InputItems[0] as EItem).BrowsePath;
                            nsi.Name = "SourceItem_Id";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Destination Item ID":
                            nsi = new ListViewItem.ListViewSubItem();
                            // The destination follows the same rule, NodeId for a UAItem and
                            // BrowsePath otherwise, and DestinationItem must be set.
                            nsi.Text = (eItem.DestinationItem is UAItem) ? (eItem.DestinationItem as UAItem).Item.NodeId.ToString() : (eItem.DestinationItem as EItem).BrowsePath;
                            nsi.Name = "DestinationItem_Id";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Item Name":
                        case "Source Item Name":
                            nsi = new ListViewItem.ListViewSubItem();
                            // The null-conditional gives a null text instead of throwing when the
                            // first input is not an EItem.
                            nsi.Text = (eItem.InputItems[0] as EItem)?.GetOriginalName;
                            nsi.Name = "SourceItem_Name";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Destination Item Name":
                            nsi = new ListViewItem.ListViewSubItem();
                            // The text is null when there is no destination item.
                            nsi.Text = eItem.DestinationItem?.GetOriginalName;
                            nsi.Name = "DestinationItem_Name";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Value":
                        case "Source Value":
                            nsi = new ListViewItem.ListViewSubItem();
                            // Value, timestamp and quality cells start empty in both branches.
                            nsi.Text = "";
                            nsi.Name = "SourceValue";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Destination Value":
                            nsi = new ListViewItem.ListViewSubItem();
                            nsi.Text = "";
                            nsi.Name = "DestinationValue";
                            temp.SubItems.Add(nsi);
                            break;
                        case "TimeStamp":
                        case "Source TimeStamp":
                            nsi = new ListViewItem.ListViewSubItem();
                            nsi.Text = "";
                            nsi.Name = "SourceTimeStamp_Source";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Destination TimeStamp":
                            nsi = new ListViewItem.ListViewSubItem();
                            nsi.Text = "";
                            nsi.Name = "DestinationTimeStamp_Source";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Quality":
                        case "Source Quality":
                            nsi = new ListViewItem.ListViewSubItem();
                            nsi.Text = "";
                            nsi.Name = "SourceQuality";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Destination Quality":
                            nsi = new ListViewItem.ListViewSubItem();
                            nsi.Text = "";
                            nsi.Name = "DestinationQuality";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Update Rate":
                            nsi = new ListViewItem.ListViewSubItem();
                            // The rate is formatted by the shared engineering-unit helper. The
                            // item must be an EItem for the cast to yield a value.
                            nsi.Text = CommonInterfaces.Utilities.TimeToEngineeringUnitDisplay((eItem as EItem).Properties.UpdateRate);
                            nsi.Name = "Update_Rate";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Update Count":
                            nsi = new ListViewItem.ListViewSubItem();
                            // The update count starts at "0" for bridges.
                            nsi.Text = "0";
                            nsi.Name = "UpDate_Count";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Data Type":
                        case "Source Data Type":
                            nsi = new ListViewItem.ListViewSubItem();
                            // The data type comes from the first input item. The marker types
                            // EItem.UnknownType and EItem.NoReply get fixed messages, and null
                            // gets its own message.
                            if ((eItem.InputItems[0] as EItem).Properties.DataType != null)
                            {
                                if ((eItem.InputItems[0] as EItem).Properties.DataType == typeof(EItem.UnknownType)) nsi.Text = "Unknown type";
                                else if ((eItem.InputItems[0] as EItem).Properties.DataType == typeof(EItem.NoReply)) nsi.Text = "No reply from OPC Server";
                                else
                                {
                                    string dtType = (eItem.InputItems[0] as EItem).Properties.DataType.ToString();
                                    // The type's full name is split on dots and the last part is
                                    // kept. For example, System.Double becomes Double, and a name
                                    // without a dot is kept whole.
                                    string[] dtPart = dtType.Split('.');
                                    if (dtPart.Count() > 0) nsi.Text = dtPart[dtPart.Count() - 1];
                                }
                            }
                            else
                            {
                                nsi.Text = "Datatype hasn't been set for this bridge";
                            }
                            nsi.Name = "SourceData_Type";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Destination Data Type":
                            nsi = new ListViewItem.ListViewSubItem();
                            // The destination item uses the same data-type rule, with its own
                            // wording for an unset type.
                            if (eItem.DestinationItem.Properties.DataType != null)
                            {
                                if (eItem.DestinationItem.Properties.DataType == typeof(EItem.UnknownType)) nsi.Text = "Unknown type";
                                else if (eItem.DestinationItem.Properties.DataType == typeof(EItem.NoReply)) nsi.Text = "No reply from OPC Server";
                                else
                                {
                                    string dtType = eItem.DestinationItem.Properties.DataType.ToString();
                                    string[] dtPart = dtType.Split('.');
                                    if (dtPart.Count() > 0) nsi.Text = dtPart[dtPart.Count() - 1];
                                }
                            }
                            else
                            {
                                nsi.Text = "Datatype isn't set for the bridge item";
                            }
                            nsi.Name = "DestinationData_Type";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Enabled":
                            nsi = new ListViewItem.ListViewSubItem();
                            // Enabled and Paused show the booleans as True or False.
                            nsi.Text = (eItem as EItem).Enabled.ToString();
                            nsi.Name = "Enabled";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Paused":
                            nsi = new ListViewItem.ListViewSubItem();
                            // Paused is read straight from the virtual item and needs no cast.
                            nsi.Text = eItem.Paused.ToString();
                            nsi.Name = "Paused";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Archive":
                        case "Archive Name":
                            nsi = new ListViewItem.ListViewSubItem();
                            // Archive shows the destination item's server name, so DestinationItem
                            // must be set.
                            nsi.Text = eItem.DestinationItem.Server.UserFriendlyName.ToString();
                            nsi.Name = "Archive";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Buffer Queue Size":
                            nsi = new ListViewItem.ListViewSubItem();
                            // The buffer queue size starts at "0".
                            nsi.Text = "0";
                            nsi.Name = "BufferQueueSize";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Computer":
                        case "Source Computer":
                            nsi = new ListViewItem.ListViewSubItem();
                            // The null test and the text both use the first input item's server
                            // computer, shown by its browse path.
                            // When the computer is not a Resource, the as-cast gives null and
                            // BrowsePath throws.
                            if ((eItem.InputItems[0] as EItem).Server.Computer != null) nsi.Text = ((eItem.InputItems[0] as EItem).Server.Computer as Resource).BrowsePath;
                            else nsi.Text = "N/A";
                            nsi.Name = "SourceComputerName";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Destination Computer":
                            nsi = new ListViewItem.ListViewSubItem();
                            // Destination Computer follows the source rule using the destination
                            // item's server, and shows N/A when that server has no computer.
                            if ((eItem as EVirtualItem).DestinationItem.Server.Computer != null) nsi.Text = ((eItem as EVirtualItem).DestinationItem.Server.Computer as Resource).BrowsePath;
                            else nsi.Text = "N/A";
                            nsi.Name = "DestinationComputerName";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Server":
                        case "Source Server":
                            nsi = new ListViewItem.ListViewSubItem();
                            // The source server name comes from the first input's server, and the
                            // destination server name from the destination item's server.
                            nsi.Text = (eItem.InputItems[0] as EItem).Server.UserFriendlyName;
                            nsi.Name = "SourceServerName";
                            temp.SubItems.Add(nsi);
                            break;
                        case "Destination Server":
                            nsi = new ListViewItem.ListViewSubItem();
                            nsi.Text = (eItem as EVirtualItem).DestinationItem.Server.UserFriendlyName;
                            nsi.Name = "DestinationServerName";
                            temp.SubItems.Add(nsi);
                            break;
                    }

                }
            }

            #region Calc items / normal virtual items
            else
            {
                // Calculated and other non-bridge items ignore the headers. After an empty row
                // text, they always add the same 25 named subitems in one fixed order. The list's
                // columns must follow that order for the cells to line up.
                temp.Text = "";
                ListViewItem.ListViewSubItem nsi = new ListViewItem.ListViewSubItem();

                //Status
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = "";
                nsi.Name = "Status";
                temp.SubItems.Add(nsi);

                //Alarm
                nsi = new ListViewItem.ListViewSubItem();
                // This is the same watchdog alarm mark as in the bridge branch.
                if (((EItem)eItem).Watchdog.Configured)
                {
                    nsi.Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                    nsi.Text = '%'.ToString();
                    nsi.ForeColor = Color.Black;
                }
                else nsi.Text = "";
                nsi.Name = "Alarm";
                temp.SubItems.Add(nsi);

                //Computer
                nsi = new ListViewItem.ListViewSubItem();
                // Both computer cells use the virtual item's own server computer, not that of an
                // input or destination item.
                if (eItem.Server.Computer != null) nsi.Text = (((EItem)eItem).Server.Computer as Resource).BrowsePath;
                else nsi.Text = "N/A";
                nsi.Name = "SourceComputerName";
                temp.SubItems.Add(nsi);

                //Destination Computer
                nsi = new ListViewItem.ListViewSubItem();
                if (((EItem)eItem).Server.Computer != null) nsi.Text = (((EItem)eItem).Server.Computer as Resource).BrowsePath;
                else nsi.Text = "N/A";
                nsi.Name = "DestinationComputerName";
                temp.SubItems.Add(nsi);

                //Server
                nsi = new ListViewItem.ListViewSubItem();
                // FirstOrDefault makes an empty input list give a null text rather than an
                // exception.
                nsi.Text = (eItem.InputItems.FirstOrDefault() as EItem)?.Server.UserFriendlyName;
                nsi.Name = "SourceServerName";
                temp.SubItems.Add(nsi);

                //destination server
                nsi = new ListViewItem.ListViewSubItem();
                // Null-conditional access leaves the text null when there is no destination item.
                nsi.Text = eItem.DestinationItem?.Server.UserFriendlyName;
                nsi.Name = "DestinationServerName";
                temp.SubItems.Add(nsi);

                //source Item ID
                nsi = new ListViewItem.ListViewSubItem();
                // The source ID cell shows the item's OriginalExpression instead of an input
                // item's ID.
                nsi.Text = eItem.OriginalExpression;
                nsi.Name = "SourceItem_Id";
                temp.SubItems.Add(nsi);

                //destination item ID
                nsi = new ListViewItem.ListViewSubItem();
                // A missing destination shows "No destination". Otherwise the cell shows the
                // NodeId for a UAItem or the BrowsePath for anything else.
                if (eItem.DestinationItem != null) nsi.Text = (eItem.DestinationItem is UAItem) ? (eItem.DestinationItem as UAItem).Item.NodeId.ToString() : (eItem.DestinationItem as EItem).BrowsePath;
                else nsi.Text = "No destination";
                nsi.Name = "DestinationItem_Id";
                temp.SubItems.Add(nsi);

                //source item name
                nsi = new ListViewItem.ListViewSubItem();
                // The source name is the virtual item's own UserFriendlyName.
                nsi.Text = (eItem as EItem).UserFriendlyName;
                nsi.Name = "SourceItem_Name";
                temp.SubItems.Add(nsi);

                //destination item name
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = (eItem as EVirtualItem)?.DestinationItem?.UserFriendlyName;
                nsi.Name = "DestinationItem_Name";
                temp.SubItems.Add(nsi);

                //source value
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = "";
                nsi.Name = "SourceValue";
                temp.SubItems.Add(nsi);

                //destination value
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = "";
                nsi.Name = "DestinationValue";
                temp.SubItems.Add(nsi);

                //Timestamp source
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = "";
                nsi.Name = "SourceTimeStamp_Source";
                temp.SubItems.Add(nsi);

                //timestamp destination
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = "";
                nsi.Name = "DestinationTimeStamp_Source";
                temp.SubItems.Add(nsi);

                //Quality
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = "";
                nsi.Name = "SourceQuality";
                temp.SubItems.Add(nsi);

                //Destination Quality
                nsi = new ListViewItem.ListViewSubItem();
                // Destination quality is the item's own Quality, passed as text to
                // GetStatusCodeString for display.
                nsi.Text = CommonInterfaces.Utilities.GetStatusCodeString((eItem as EItem).Properties.Quality.ToString());
                nsi.Name = "DestinationQuality";
                temp.SubItems.Add(nsi);

                //Update Rate
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = CommonInterfaces.Utilities.TimeToEngineeringUnitDisplay((eItem as EItem).Properties.UpdateRate);
                nsi.Name = "Update_Rate";
                temp.SubItems.Add(nsi);

                //Update Count
                nsi = new ListViewItem.ListViewSubItem();
                // Bridges start the count at "0", but here it is the item's current UpdateCount.
                nsi.Text = (eItem as EItem).Properties.UpdateCount.ToString();
                nsi.Name = "Update_Count";
                temp.SubItems.Add(nsi);

                //Source Data type
                nsi = new ListViewItem.ListViewSubItem();
                // These items have no source data type, so a fixed text fills the cell.
                nsi.Text = "No Source item";
                nsi.Name = "SourceData_Type";
                temp.SubItems.Add(nsi);

                //Destination Data Type
                nsi = new ListViewItem.ListViewSubItem();
                // The destination data type cell shows the virtual item's own DataType and uses
                // the same last-dotted-part rule as the bridge branch.
                if ((eItem as EItem).Properties.DataType != null)
                {
                    if ((eItem as EItem).Properties.DataType == typeof(EItem.UnknownType)) nsi.Text = "Unknown type";
                    else if ((eItem as EItem).Properties.DataType == typeof(EItem.NoReply)) nsi.Text = "No reply from OPC Server";
                    else
                    {
                        string dtType = (eItem as EItem).Properties.DataType.ToString();
                        string[] dtPart = dtType.Split('.');
                        if (dtPart.Count() > 0) nsi.Text = dtPart[dtPart.Count() - 1];
                    }
                }
                else
                {
                    nsi.Text = "Datatype hasn't been set for this bridge";
                }
                nsi.Name = "DestinationData_Type";
                temp.SubItems.Add(nsi);

                //enabled
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = (eItem as EItem).Enabled.ToString();
                nsi.Name = "Enabled";
                temp.SubItems.Add(nsi);

                //paused
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = eItem.Paused.ToString();
                nsi.Name = "Paused";
                temp.SubItems.Add(nsi);

                //Archive
                nsi = new ListViewItem.ListViewSubItem();
                // The text is null when there is no destination.
                nsi.Text = eItem.DestinationItem?.Server.UserFriendlyName.ToString();
                nsi.Name = "Archive";
                temp.SubItems.Add(nsi);

                //BufferSize
                nsi = new ListViewItem.ListViewSubItem();
                nsi.Text = "0";
                nsi.Name = "BufferQueueSize";
                temp.SubItems.Add(nsi);

                //Direction
                nsi = new ListViewItem.ListViewSubItem();
                // Direction comes last in this branch. For bridges it goes wherever its header
                // sits.
                nsi.Text = eItem.DataDirection.ToString();
                nsi.Name = "Direction";
                temp.SubItems.Add(nsi);
            }

            #endregion

            // With the item style turned off, each subitem keeps its own Font and ForeColor, so
            // the WingDings alarm mark is drawn in its font. With it on, every cell would take the
            // row's style.
            temp.UseItemStyleForSubItems = false;
            // The row's own background is gray.
            temp.BackColor = Color.Gray;
            return temp;
        }

        /* SetListviewIcons(Resources.UAItem uaitem, ItemInformation iteminformation, ListViewItem lvi)
             - Sets status icons for the provided listviewitem based on the provided ItemInformation
         */
        private void SetListviewIcons(UAItem uaitem, ItemInformation iteminformation, ListViewItem lvi)
        {
            // A null row is ignored. The row must contain subitems keyed Trigger and BridgeStatus,
            // plus Direction when the item is enabled and not paused, because the string indexer
            // yields null for a missing key. The steps run in order and later ones overwrite
            // ImageIndex: bridge state first, then bridge status when both ends are connected,
            // then stopped or paused.
            if (lvi == null) return;

            //Sets trigger icon
            if (string.IsNullOrEmpty(iteminformation.Trigger)) lvi.SubItems["Trigger"].Text = "";
            else
            {
                // A non-empty Trigger holds a serialized WatchDog. A configured watchdog shows the
                // WingDings '%' mark, green when enabled and gray when disabled. An unconfigured
                // watchdog leaves the cell blank, the same as an empty Trigger.
                WatchDog watchdog = WatchDog.DeserializeWatchDog(iteminformation.Trigger);
                if (watchdog.Configured)
                {
                    if (watchdog.Enabled)
                    {
                        lvi.SubItems["Trigger"].Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                        lvi.SubItems["Trigger"].Text = '%'.ToString();
                        lvi.SubItems["Trigger"].ForeColor = Color.Green;
                    }
                    else
                    {
                        lvi.SubItems["Trigger"].Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                        lvi.SubItems["Trigger"].Text = '%'.ToString();
                        lvi.SubItems["Trigger"].ForeColor = Color.Gray;
                    }
                }
                else
                {
                    lvi.SubItems["Trigger"].Text = "";
                }
            }


            #region - Bridge Parameter Status Icons
            // BridgeState arrives as text and is parsed into eBridgeState without regard to case.
            // An empty value counts as both disconnected. Text that matches no member makes
            // Enum.Parse throw.
            string bridgestateinput = iteminformation.BridgeState;
            EVirtualItem.eBridgeState bridgestate;
            if (string.IsNullOrEmpty(bridgestateinput))
            {
                bridgestate = EVirtualItem.eBridgeState.BothDisconnected;  //Default when no state is reported
            }
            else bridgestate = (EVirtualItem.eBridgeState)Enum.Parse(typeof(EVirtualItem.eBridgeState), bridgestateinput, true);

            // Each state picks a row image and a BridgeStatus mark. Database servers use the
            // OpcItem_Database keys and all other servers use the Bridge_2_Items keys. For
            // example, "sourcedisconnected" parses to SourceDisconnected, which on a non-database
            // server selects Bridge_2_Items_Bad_Good, index 2 from LoadIcons, with a red fail
            // mark.
            switch (bridgestate)
            {
                case EVirtualItem.eBridgeState.BothConnected:
                    if (ServerType == UAServerCreator.ServerType.DatabaseServer) lvi.ImageIndex = IconLookup["OpcItem_Database_good_good"];
                    else lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Good"];
                    lvi.SubItems["BridgeStatus"].Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                    // CheckmarkChar and FailChar are characters of the shared WingDings helper, so
                    // the cell's font is set to WingDings first.
                    lvi.SubItems["BridgeStatus"].Text = CommonInterfaces.Utilities.WingDings.CheckmarkChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = Color.Green;
                    break;
                case EVirtualItem.eBridgeState.SourceDisconnected:
                    if (ServerType == UAServerCreator.ServerType.DatabaseServer) lvi.ImageIndex = IconLookup["OpcItem_Database_bad_good"];
                    else lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Good"];
                    lvi.SubItems["BridgeStatus"].Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = CommonInterfaces.Utilities.WingDings.FailChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = Color.Red;
                    break;
                case EVirtualItem.eBridgeState.DestinationDisconnected:
                    if (ServerType == UAServerCreator.ServerType.DatabaseServer) lvi.ImageIndex = IconLookup["OpcItem_Database_good_bad"];
                    else lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Bad"];
                    lvi.SubItems["BridgeStatus"].Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = CommonInterfaces.Utilities.WingDings.FailChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = Color.Red;
                    break;
                case EVirtualItem.eBridgeState.BothDisconnected:
                    if (ServerType == UAServerCreator.ServerType.DatabaseServer) lvi.ImageIndex = IconLookup["OpcItem_Database_bad_bad"];
                    else lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Bad"];
                    lvi.SubItems["BridgeStatus"].Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = CommonInterfaces.Utilities.WingDings.FailChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = Color.Red;
                    break;
            }


            // BridgeStatus is parsed the same way, and an empty value means BadBad.
            string bridgestatusinput = iteminformation.BridgeStatus;
            EVirtualItem.eBridgeStatus bridgestatus;
            if (string.IsNullOrEmpty(bridgestatusinput))
            {
                bridgestatus = EVirtualItem.eBridgeStatus.BadBad;  // Default when no status is reported
            }
            else bridgestatus = (EVirtualItem.eBridgeStatus)Enum.Parse(typeof(EVirtualItem.eBridgeStatus), bridgestatusinput, true);


            // Change icons based on BridgeStatus - what the bridge does with the data from the source item
            if (bridgestate == EVirtualItem.eBridgeState.BothConnected)
            {
                // Only a fully connected bridge is refined by status, and only then are the other
                // cells recoloured: black for GoodGood and red for every other status. For any
                // other state, the image from the state switch stays and the cell colours are left
                // as they were.
                switch (bridgestatus)
                {
                    case EVirtualItem.eBridgeStatus.GoodGood:
                        // GoodGood repeats the look the state switch already chose for
                        // BothConnected. Every other status replaces it.
                        if (ServerType == UAServerCreator.ServerType.DatabaseServer) lvi.ImageIndex = IconLookup["OpcItem_Database_good_good"];
                        else lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Good"];
                        lvi.SubItems["BridgeStatus"].Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                        lvi.SubItems["BridgeStatus"].Text = CommonInterfaces.Utilities.WingDings.CheckmarkChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = Color.Green;

                        // Every subitem except BridgeStatus turns black, which clears any red set
                        // on this row by an earlier bad status.
                        for (int k = 0; k < lvi.SubItems.Count; k++)
                        {
                            if (lvi.SubItems[k].Name != "BridgeStatus") lvi.SubItems[k].ForeColor = Color.Black;
                        }
                        break;
                    case EVirtualItem.eBridgeStatus.GoodBad:
                        if (ServerType == UAServerCreator.ServerType.DatabaseServer) lvi.ImageIndex = IconLookup["OpcItem_Database_good_bad"];
                        else lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Bad"];
                        // Half-good statuses show WarningChar in the narrow font, in dark
                        // goldenrod, instead of a WingDings mark.
                        lvi.SubItems["BridgeStatus"].Font = CommonInterfaces.Utilities.WingDings.ArielNarrowFont;
                        lvi.SubItems["BridgeStatus"].Text = CommonInterfaces.Utilities.WingDings.WarningChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = Color.DarkGoldenrod;

                        for (int k = 0; k < lvi.SubItems.Count; k++)
                        {
                            if (lvi.SubItems[k].Name != "BridgeStatus") lvi.SubItems[k].ForeColor = Color.Red;
                        }
                        break;
                    case EVirtualItem.eBridgeStatus.BadGood:
                        if (ServerType == UAServerCreator.ServerType.DatabaseServer) lvi.ImageIndex = IconLookup["OpcItem_Database_bad_good"];
                        else lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Good"];
                        lvi.SubItems["BridgeStatus"].Font = CommonInterfaces.Utilities.WingDings.ArielNarrowFont;
                        lvi.SubItems["BridgeStatus"].Text = CommonInterfaces.Utilities.WingDings.WarningChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = Color.DarkGoldenrod;

                        for (int k = 0; k < lvi.SubItems.Count; k++)
                        {
                            if (lvi.SubItems[k].Name != "BridgeStatus") lvi.SubItems[k].ForeColor = Color.Red;
                        }
                        break;
                    case EVirtualItem.eBridgeStatus.BadBad:
                        if (ServerType == UAServerCreator.ServerType.DatabaseServer) lvi.ImageIndex = IconLookup["OpcItem_Database_bad_bad"];
                        else lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Bad"];
                        lvi.SubItems["BridgeStatus"].Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                        lvi.SubItems["BridgeStatus"].Text = CommonInterfaces.Utilities.WingDings.FailChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = Color.Red;

                        for (int k = 0; k < lvi.SubItems.Count; k++)
                        {
                            if (lvi.SubItems[k].Name != "BridgeStatus") lvi.SubItems[k].ForeColor = Color.Red;
                        }
                        break;
                    // Any value outside the four listed statuses falls back to the BadBad look.
                    default:
                        if (ServerType == UAServerCreator.ServerType.DatabaseServer) lvi.ImageIndex = IconLookup["OpcItem_Database_bad_bad"];
                        else lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Bad"];
                        lvi.SubItems["BridgeStatus"].Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                        lvi.SubItems["BridgeStatus"].Text = CommonInterfaces.Utilities.WingDings.FailChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = Color.Red;

                        for (int k = 0; k < lvi.SubItems.Count; k++)
                        {
                            if (lvi.SubItems[k].Name != "BridgeStatus") lvi.SubItems[k].ForeColor = Color.Red;
                        }
                        break;
                }
            }
            #endregion

            #region - Virtual Item Status Icons
            // Bridge Enabled
            if (iteminformation.Enabled == false)
            {
                // A disabled item shows the stop image and a paused item the pause image,
                // replacing any bridge image chosen above. Disabled wins when both apply. In these
                // two cases the Direction cell is left untouched.
                lvi.ImageIndex = IconLookup["player_stop"];
            }
            // Bridge Paused
            else if (iteminformation.Paused)
            {
                lvi.ImageIndex = IconLookup["player_pause"];
            }
            else
            {
                // For a running item, the Direction cell gets one of two WingDings glyphs: one
                // when Direction equals the cached text of Direction.NA, the other for every other
                // value.
                lvi.SubItems["Direction"].Font = CommonInterfaces.Utilities.WingDings.WingDingsFont;
                lvi.SubItems["Direction"].Text = iteminformation.Direction == EVirtualItem.Direction.NA.ToStringCached() ?
                                                    'ó'.ToString() :
                                                    'ð'.ToString();
                lvi.SubItems["Direction"].ForeColor = Color.Black;
            }

            #endregion

        }

        /// <summary>
        /// Create imagelist that holds icons for different stats of the bridges.
        /// </summary>
        private void LoadIcons()
        {
            // Each image is added to imIcons and its key is mapped to the index that image
            // received. That only holds if iconindex starts equal to the image list's current
            // count, which is zero for an empty list. The database keys are added in a different
            // order from the bridge keys, so callers must look icons up by key. After this runs,
            // 11 keys map to indices 0 to 10, with player_stop at 8 and CalculatedItemGood at 10.
            int iconindex = 0;

            // Bridge_Icons
            imIcons.Images.Add(Properties.Resources.Bridge_2_Items_Good_Good);
            IconLookup.Add("Bridge_2_Items_Good_Good", iconindex);
            iconindex += 1;

            imIcons.Images.Add(Properties.Resources.Bridge_2_Items_Good_Bad);
            IconLookup.Add("Bridge_2_Items_Good_Bad", iconindex);
            iconindex += 1;

            imIcons.Images.Add(Properties.Resources.Bridge_2_Items_Bad_Good);
            IconLookup.Add("Bridge_2_Items_Bad_Good", iconindex);
            iconindex += 1;

            imIcons.Images.Add(Properties.Resources.Bridge_2_Items_Bad_Bad);
            IconLookup.Add("Bridge_2_Items_Bad_Bad", iconindex);
            iconindex += 1;

            // Database_Bridge_Icons
            imIcons.Images.Add(Properties.Resources.OpcItem_Database_good_good);
            IconLookup.Add("OpcItem_Database_good_good", iconindex);
            iconindex += 1;

            imIcons.Images.Add(Properties.Resources.OpcItem_Database_bad_good);
            IconLookup.Add("OpcItem_Database_bad_good", iconindex);
            iconindex += 1;

            imIcons.Images.Add(Properties.Resources.OpcItem_Database_bad_bad);
            IconLookup.Add("OpcItem_Database_bad_bad", iconindex);
            iconindex += 1;

            imIcons.Images.Add(Properties.Resources.OpcItem_Database_good_bad);
            IconLookup.Add("OpcItem_Database_good_bad", iconindex);
            iconindex += 1;

            // Bridge_Stopped and Bridge_Paused -> player_stop and player_pause
            imIcons.Images.Add(Properties.Resources.player_stop);
            IconLookup.Add("player_stop", iconindex);
            iconindex += 1;

            imIcons.Images.Add(Properties.Resources.player_pause);
            IconLookup.Add("player_pause", iconindex);
            iconindex += 1;

            imIcons.Images.Add(Properties.Resources.CalculatedItemGood);
            IconLookup.Add("CalculatedItemGood", iconindex);
            iconindex += 1;
        }

        /// <summary>
        /// Maps each child resource's UserFriendlyName to that resource as a UAItem. A child that
        /// is not a UAItem maps to null. Dictionary.Add throws ArgumentException when two children
        /// share a name.
        /// </summary>
        private Dictionary<string, UAItem> GetBridgeAttributes(UAItem bridgeitem)
        {
            Dictionary<string, UAItem> dict = new Dictionary<string, UAItem>();
            List<Resource> lst = bridgeitem.EnumerateResources();
            foreach (Resource x in lst)
            {
                dict.Add(x.UserFriendlyName, x as UAItem);
            }

            return dict;
        }



        #region Serverparse events


        /// <summary>
        /// Receives property changed events from the forwarding server.
        /// </summary>
        /// <param name="sender">UAServer from OPC UA Forwardability server</param>
        /// <param name="e">Propertyname</param>
        private void ServerManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Dispatches on the changed property's name. BaseState, AddItem, RemoveItem and any
            // unlisted names do nothing here.
            switch (e.PropertyName)
            {
                case "MessageInfo":
                    // MessageInfo forwards TheServer's ResourceInfo, not anything taken from the
                    // sender.
                    SendMessage(TheServer.ResourceInfo);
                    break;
                case "BaseState":
                    break;
                case "ServerState":
                    // The sender is taken to be the UAServer whose state changed.
                    UAServer sr = sender as UAServer;
                    Debug.WriteLine(string.Format("forwardtab prop changed: serverstate: {0}", sr.State));
                    // Items are loaded only when the server reaches connected (Asynchronous). The GUI is
                    // refreshed on every state change.
                    if (sr.State == EServer.ServerState.Asynchronous)
                    {
                        AddItemsFromServer(lv_VirtualBridge);
                    }
                    SetGui();
                    break;
                case "ReconnectState":
                    UAServer server = sender as UAServer;
                    // A ReconnectingIn of -1 shows just the server name. Otherwise it shows a
                    // countdown: for example, 5 with the name ServerA gives "5 seconds before
                    // reconnecting to ServerA".
                    string streetext = server.ReconnectingIn == -1 ? server.UserFriendlyName :
                        server.ReconnectingIn.ToString() + " seconds before reconnecting to " + server.UserFriendlyName;
                    try
                    {
                        // Invoke runs the label update on the thread that owns the label's handle
                        // and waits for it. Any exception, such as a missing window handle, is
                        // discarded, and the label keeps its old text.
                        lbl_ServiceRuntimeStatus.Invoke(new MethodInvoker(delegate ()
                        {

                            lbl_ServiceRuntimeStatus.Text = (streetext);
                        }));
                    }
                    catch (Exception) { }
                    break;
                case "SubscriptionUpdate":
                    // This only sets the updaterecieved flag; nothing is redrawn here.
                    updaterecieved = true;
                    break;
                case "ServerCreatorUpdate":
                    // The sender replaces ServerCreator, or sets it to null if it is not a
                    // UAServerCreator, before the GUI is updated.
                    ServerCreator = sender as UAServerCreator;
                    UpdateGui();
                    break;
                case "AddItem":
                    break;
                case "RemoveItem":
                    break;
                case "MethodResult":
                    // The sender is passed on as a ResourceInfo, null when it is not one.
                    // ServerManagerMessage does the same.
                    SendMessage(sender as ResourceInfo);
                    break;
                case "ServerManagerMessage":
                    SendMessage(sender as ResourceInfo);
                    break;
            }
        }
        #endregion
    }
}
