/*
 * Builds and styles the rows of a virtual list view that shows calculations and bridges for a UA
 * server tab. CreateVirtualListViewCalculationItem turns one EVirtualItem into a ListViewItem with
 * a fixed run of named sub-items. Bridges fill the source columns from their first input item and
 * the destination columns from their destination item; non-bridge calculations fill most columns
 * from the calculation itself. Every row starts gray. SetListviewIcons later finds the "Trigger"
 * and "BridgeStatus" sub-items by name and sets glyphs, colors and the row image from the
 * BridgeState, BridgeStatus, Enabled and Paused attributes. The sub-item names are therefore what
 * ties the two methods together.
 */
#undef DEBUG
#define VERBOSE
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using Opc.Ua.Configuration;
using System.Linq.Expressions;
using static CommonInterfaces.Utilities;
using Resources;
using Expert_Server_Configuration;
#pragma warning disable 612, 618
#pragma warning disable IDE1006 //disables the warning "Name must begin with an upper case character"

namespace UAServerTab
{
    public  partial class UAServerTab 
    {
        #region Virtual Listview for Calculations associated with UA Server Tabs

        /// <summary>
        /// Returns a fully populated row, or null for a null item, adding sub-items in the same
        /// column order in both branches so that list columns line up by position. Each sub-item
        /// also gets a Name so SetListviewIcons can reach it by key. Icons and status colors are
        /// not chosen here; the caller is expected to run SetListviewIcons afterwards.
        /// </summary>
        private System.Windows.Forms.ListViewItem CreateVirtualListViewCalculationItem(EVirtualItem eItem)
        {
            ListViewItem lvi;

            // A null item gives a null row rather than an empty one, so callers must handle null.
            if (eItem == null)
                return null;

            lvi = new ListViewItem();
            // The bridge branch reads InputItems[0] and DestinationItem without checks, so a
            // bridge needs at least one input item and a destination item with a server. The two
            // computer columns and the server-name columns also need that server to be a Resource.
            if (eItem.IsBridge)
            {
                // The main column text stays empty; the status glyph goes into the BridgeStatus
                // sub-item later.
                lvi.Text = "";
                ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = "";
                lvsi.Name = "BridgeStatus";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // A configured watchdog is marked by a '%' drawn in the WingDings font in black.
                // SetListviewIcons later recolors it from the remote watchdog's enabled flag.
                if ((eItem as EItem).Watchdog.Configured)
                {
                    lvsi.Font = WingDings.WingDingsFont;
                    lvsi.Text = '%'.ToString();
                    lvsi.ForeColor = System.Drawing.Color.Black;
                }
                else
                    lvsi.Text = "";
                lvsi.Name = "Trigger";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // This checks the first input item's server for a computer, and the text comes
                // from that same computer.
                if ((eItem.InputItems[0] as EItem).Server.Computer != null)
                    lvsi.Text = (((eItem.InputItems[0] as EItem).Server).Computer as Resource).BrowsePath;
                else
                    lvsi.Text = "N/A";
                // When the source server has no computer, this column shows "N/A" instead of a
                // browse path.
                lvsi.Name = "SourceComputerName";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // This checks the destination item's server for a computer, and the text comes
                // from that same computer.
                if (eItem.DestinationItem.Server.Computer != null)
                    lvsi.Text = (eItem.DestinationItem.Server.Computer as Resource).BrowsePath;
                else
                    lvsi.Text = "N/A";
                lvsi.Name = "DestinationComputerName";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // Server names come from the Resource view of each side's server.
                lvsi.Text = (((eItem.InputItems[0] as EItem).Server) as Resource).UserFriendlyName;
                lvsi.Name = "SourceServerName";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = ((eItem.DestinationItem.Server) as Resource).UserFriendlyName;
                lvsi.Name = "DestinationServerName";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // UA items are identified by their OPC UA NodeId text, and any other item by its
                // browse path.
                lvsi.Text = eItem.InputItems[0] is UAItem ? (eItem.InputItems[0] as UAItem).Item.NodeId.ToString() : (eItem.InputItems[0] as EItem).BrowsePath;
                lvsi.Name = "SourceItem_Id";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = eItem.DestinationItem is UAItem ? (eItem.DestinationItem as UAItem).Item.NodeId.ToString() : eItem.DestinationItem.BrowsePath;
                lvsi.Name = "DestinationItem_Id";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // The ?. leaves the text null when the input item is not an EItem, where the casts
                // in the other columns would throw.
                lvsi.Text = (eItem.InputItems[0] as EItem)?.GetOriginalName;
                lvsi.Name = "SourceItem_Name";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = (eItem.DestinationItem as EItem)?.GetOriginalName;
                lvsi.Name = "DestinationItem_Name";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = (eItem.InputItems[0] as EItem).Properties.GetValueAsString();
                lvsi.Name = "SourceValue";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = eItem.DestinationItem.Properties.GetValueAsString();
                lvsi.Name = "DestinationValue";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // Source timestamps are converted to local time and shown as a long time string
                // with no date.
                lvsi.Text = (eItem.InputItems[0] as EItem).Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
                lvsi.Name = "SourceTimeStamp_Source";
                lvi.SubItems.Add(lvsi);
            
                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = eItem.DestinationItem.Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
                lvsi.Name = "DestinationTimeStamp_Source";
                lvi.SubItems.Add(lvsi);

                // Both quality columns start empty for bridges.
                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = "";
                lvsi.Name = "SourceQuality";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = "";
                lvsi.Name = "DestinationQuality";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // The update rate comes from the bridge itself, not from either end, and carries a
                // " milliseconds" suffix; for example, 500 becomes "500 milliseconds".
                lvsi.Text = (eItem as EItem).Properties.UpdateRate.ToString() + " milliseconds";
                lvsi.Name = "Update_Rate";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // The two marker types UnknownType and NoReply get fixed texts. Any other type is
                // shown by its short name, and a null type gets an explanatory message.
                if ((eItem.InputItems[0] as EItem).Properties.DataType != null)
                {
                    if ((eItem.InputItems[0] as EItem).Properties.DataType == typeof(EItem.UnknownType))
                        lvsi.Text = "Unknown type";
                    else if ((eItem.InputItems[0] as EItem).Properties.DataType == typeof(EItem.NoReply))
                        lvsi.Text = "No reply from OPC Server";
                    else
                    {
                        // The full type name is split on dots and the last part is kept; for
                        // example, "System.Double" splits into "System" and "Double" and shows
                        // "Double".
                        string s = (eItem.InputItems[0] as EItem).Properties.DataType.ToString();
                        string[] subs = s.Split('.');
                        if (subs.Count() > 0)
                            lvsi.Text = subs[subs.Count() - 1];
                    }
                }
                else
                {
                    lvsi.Text = "Datatype hasn't been set for this bridge";
                }
                lvsi.Name = "SourceData_Type";
                lvi.SubItems.Add(lvsi);
            
                lvsi = new ListViewItem.ListViewSubItem();
                // The destination data type uses the same rules as the source, with its own
                // message when the type is null.
                if (eItem.DestinationItem.Properties.DataType != null)
                {
                    if (eItem.DestinationItem.Properties.DataType == typeof(EItem.UnknownType))
                        lvsi.Text = "Unknown type";
                    else if (eItem.DestinationItem.Properties.DataType == typeof(EItem.NoReply))
                        lvsi.Text = "No reply from OPC Server";
                    else
                    {
                        string s = eItem.DestinationItem.Properties.DataType.ToString();
                        string[] subs = s.Split('.');
                        if (subs.Count() > 0)
                            lvsi.Text = subs[subs.Count() - 1];
                    }
                }
                else
                {
                    lvsi.Text = "Datatype isn't set for the bridge item";
                }
                lvsi.Name = "DestinationData_Type";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // Enabled and Paused show the bool's ToString text, "True" or "False".
                lvsi.Text = (eItem as EItem).Enabled.ToString();
                lvsi.Name = "Enabled";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = eItem.Paused.ToString();
                lvsi.Name = "Paused";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // The Archive column repeats the destination server's friendly name.
                lvsi.Text = (eItem.DestinationItem.Server as Resource).UserFriendlyName.ToString();
                lvsi.Name = "Archive";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // The buffer queue size is written as a constant "0" here.
                lvsi.Text = "0";
                lvsi.Name = "BufferQueueSize";
                lvi.SubItems.Add(lvsi);
            }
            else
            {
                // For a non-bridge calculation the item is its own data point: both computer
                // columns show the calculation server's computer, and the value columns show the
                // calculation's own value.
                lvi.Text = "";
                ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = "";
                lvsi.Name = "BridgeStatus";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                if ((eItem as EItem).Watchdog.Configured)
                {
                    lvsi.Font = WingDings.WingDingsFont;
                    lvsi.Text = '%'.ToString();
                    lvsi.ForeColor = System.Drawing.Color.Black;
                }
                else
                    lvsi.Text = "";
                lvsi.Name = "Trigger";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // Source and destination computer are both taken from the calculation's own
                // server, so the two columns always match in this branch.
                if ((eItem as EItem).Server.Computer != null)
                    lvsi.Text = ((eItem as EItem).Server.Computer as Resource).BrowsePath;
                else
                    lvsi.Text = "N/A";
                lvsi.Name = "SourceComputerName";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                if ((eItem as EItem).Server.Computer != null)
                    lvsi.Text = ((eItem as EItem).Server.Computer as Resource).BrowsePath;
                else
                    lvsi.Text = "N/A";
                lvsi.Name = "DestinationComputerName";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // FirstOrDefault with ?. leaves the text null when there are no input items,
                // instead of throwing.
                lvsi.Text = (eItem.InputItems.FirstOrDefault() as EItem)?.Server.UserFriendlyName;
                lvsi.Name = "SourceServerName";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // A calculation with no destination item gets a null server name, not an
                // exception.
                lvsi.Text = (eItem.DestinationItem?.Server as Resource)?.UserFriendlyName;
                lvsi.Name = "DestinationServerName";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // The source id column shows the calculation's expression text instead of a single
                // item id.
                lvsi.Text = eItem.OriginalExpression;
                lvsi.Name = "SourceItem_Id";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                if (eItem.IsBridge)
                    lvsi.Text = eItem.DestinationItem is UAItem ? (eItem.DestinationItem as UAItem).Item.NodeId.ToString() : eItem.DestinationItem.BrowsePath;
                else
                    lvsi.Text = "No destination";
                lvsi.Name = "DestinationItem_Id";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // The source name column shows the calculation's own friendly name.
                lvsi.Text = (eItem)?.UserFriendlyName;
                lvsi.Name = "SourceItem_Name";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = (eItem.DestinationItem)?.UserFriendlyName;
                lvsi.Name = "DestinationItem_Name";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // Source and destination value both show the calculation's own value.
                lvsi.Text = (eItem as EItem).Properties.GetValueAsString();
                lvsi.Name = "SourceValue";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = (eItem as EItem).Properties.GetValueAsString();
                lvsi.Name = "DestinationValue";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // The input count is checked here, so a calculation with no inputs shows "No
                // source item".
                lvsi.Text = eItem.InputItems.Count > 0 ? (eItem.InputItems[0] as EItem).Properties.SourceTimestamp.ToLocalTime().ToLongTimeString() : "No source item";
                lvsi.Name = "SourceTimeStamp_Source";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = (eItem as EItem).Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
                lvsi.Name = "DestinationTimeStamp_Source";
                lvi.SubItems.Add(lvsi);
            
                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = "";
                lvsi.Name = "SourceQuality";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // Only the destination quality is filled for calculations, from the calculation's
                // own quality; the source quality column stays empty.
                lvsi.Text = (eItem as EItem).Properties.Quality.ToString();
                lvsi.Name = "DestinationQuality";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = (eItem as EItem).Properties.UpdateRate.ToString() + " milliseconds";
                lvsi.Name = "Update_Rate";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // A calculation has no single source item, so its source data type column is fixed
                // text.
                lvsi.Text = "No Source item";
                lvsi.Name = "SourceData_Type";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // The calculation's own data type goes in the destination column, with the same
                // marker-type and short-name rules as in the bridge branch.
                if ((eItem as EItem).Properties.DataType != null)
                {
                    if ((eItem as EItem).Properties.DataType == typeof(EItem.UnknownType))
                        lvsi.Text = "Unknown type";
                    else if ((eItem as EItem).Properties.DataType == typeof(EItem.NoReply))
                        lvsi.Text = "No reply from OPC Server";
                    else
                    {
                        string s = (eItem as EItem).Properties.DataType.ToString();
                        string[] subs = s.Split('.');
                        if (subs.Count() > 0)
                            lvsi.Text = subs[subs.Count() - 1];
                    }
                }
                else
                {
                    lvsi.Text = "Datatype hasn't been set for this bridge";
                }
                lvsi.Name = "DestinationData_Type";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = (eItem as EItem).Enabled.ToString();
                lvsi.Name = "Enabled";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = eItem.Paused.ToString();
                lvsi.Name = "Paused";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                // With no destination item the ?. makes the Archive text null.
                lvsi.Text = eItem.DestinationItem?.Server.UserFriendlyName.ToString();
                lvsi.Name = "Archive";
                lvi.SubItems.Add(lvsi);

                lvsi = new ListViewItem.ListViewSubItem();
                lvsi.Text = "0";
                lvsi.Name = "BufferQueueSize";
                lvi.SubItems.Add(lvsi);
            
            }

            // Turning off item style lets each sub-item keep its own font and colors; without
            // this, the WingDings glyphs and per-column colors would be replaced by the row style.
            lvi.UseItemStyleForSubItems = false;
            // The row and every sub-item are painted gray, so rows look the same until their style
            // is set elsewhere.
            lvi.BackColor = System.Drawing.Color.Gray;
            foreach (ListViewItem.ListViewSubItem lvsi in lvi.SubItems)
            { lvsi.BackColor = System.Drawing.Color.Gray; }

            return lvi;
        }
        #pragma warning disable IDE0060 // Remove unused parameter
        
        /// <summary>
        /// Restyles a row from current attribute values. attributelist must contain the keys
        /// "BridgeState", "BridgeStatus", "Enabled" and "Paused", because the dictionary indexer
        /// throws on a missing key. lvi must have sub-items named "Trigger" and "BridgeStatus", as
        /// CreateVirtualListViewCalculationItem builds. The steps run in order and each may
        /// overwrite the ImageIndex set by the one before.
        /// </summary>
        private void SetListviewIcons(UAItem uaitem, Dictionary<string, UAItem> attributelist, ListViewItem lvi)
        {
            // A missing row is ignored so callers can pass a row that isn't on screen.
            if (lvi == null)
                return;

            // A remote watchdog is shown green when enabled and gray when configured but disabled.
            // With no watchdog the Trigger cell is cleared, which overrides the black glyph set
            // when the row was built.
            if (uaitem.RemoteWatchdog.Configured)
            {
                if (uaitem.RemoteWatchdog.Enabled)
                {
                    lvi.SubItems["Trigger"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["Trigger"].Text = '%'.ToString();
                    lvi.SubItems["Trigger"].ForeColor = System.Drawing.Color.Green;
                }
                else
                {
                    lvi.SubItems["Trigger"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["Trigger"].Text = '%'.ToString();
                    lvi.SubItems["Trigger"].ForeColor = System.Drawing.Color.Gray;
                }
            }
            else
            {
                lvi.SubItems["Trigger"].Text = "";
            }       
            
            EVirtualItem.eBridgeState bridgeState;
            // The state is read as text. The ?. gives null when the entry is not an EItem.
            string s = (attributelist["BridgeState"] as EItem)?.Properties.GetValueAsString();
            // Empty or null text counts as BothDisconnected. Any other text is parsed ignoring
            // case and must match an enum name, or Enum.Parse throws.
            if (String.IsNullOrEmpty(s)) bridgeState = EVirtualItem.eBridgeState.BothDisconnected;
            else bridgeState = (EVirtualItem.eBridgeState)Enum.Parse(typeof(EVirtualItem.eBridgeState), s, true);
            // Connection state picks the icon pair, using the database icon set when ServerType is
            // Database. The checkmark appears only for BothConnected; every other state shows the
            // red fail glyph.
            switch (bridgeState)
            {
                case (EVirtualItem.eBridgeState.BothConnected):
                    if (ServerType == UAServerCreator.ServerType.Database)
                        lvi.ImageIndex = IconLookup["OpcItem_Database_good_good"]; //good good icon
                    else
                        lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Good"];
                    lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = WingDings.CheckmarkChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = System.Drawing.Color.Green;
                    break;
                case (EVirtualItem.eBridgeState.SourceDisconnected):
                    if (ServerType == UAServerCreator.ServerType.Database)
                        lvi.ImageIndex = IconLookup["OpcItem_Database_bad_good"]; //bad good icon
                    else
                        lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Good"];
                    lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = WingDings.FailChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = System.Drawing.Color.Red;
                    break;
                case (EVirtualItem.eBridgeState.DestinationDisconnected):
                    if (ServerType == UAServerCreator.ServerType.Database)
                        lvi.ImageIndex = IconLookup["OpcItem_Database_good_bad"];//good bad icon
                    else
                lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Bad"];
                    lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = WingDings.FailChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = System.Drawing.Color.Red;
                    break;
                case (EVirtualItem.eBridgeState.BothDisconnected):
                    if (ServerType == UAServerCreator.ServerType.Database)
                        lvi.ImageIndex = IconLookup["OpcItem_Database_bad_bad"]; //bad bad icon
                    else
                        lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Bad"];
                
                    lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = WingDings.FailChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = System.Drawing.Color.Red;
                    break;
            }

            EVirtualItem.eBridgeStatus bridgeStatus;
            s = (attributelist["BridgeStatus"] as EItem)?.Properties.GetValueAsString();
            // A missing status counts as BadBad, the worst case. Other text is parsed without
            // regard to case, as for the state.
            if (String.IsNullOrEmpty(s))  bridgeStatus = EVirtualItem.eBridgeStatus.BadBad;
            else bridgeStatus = (EVirtualItem.eBridgeStatus)Enum.Parse(typeof(EVirtualItem.eBridgeStatus), s, true);

            // Status only matters when both ends are connected. In that case it overrides the icon
            // and glyph chosen from the state and recolors the other cells.
            if (bridgeState == EVirtualItem.eBridgeState.BothConnected)
                switch (bridgeStatus)
                {
                    case (EVirtualItem.eBridgeStatus.GoodGood):
                        if (ServerType == UAServerCreator.ServerType.Database)
                            lvi.ImageIndex = IconLookup["OpcItem_Database_good_good"]; //good good icon
                        else
                            lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Good"];
                        lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                        lvi.SubItems["BridgeStatus"].Text = WingDings.CheckmarkChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = System.Drawing.Color.Green;

                        // For GoodGood every cell except BridgeStatus turns black. Every other
                        // status turns them red, and the BridgeStatus cell keeps its own glyph
                        // color.
                        for (int i = 0; i < lvi.SubItems.Count; i++)
                            if (lvi.SubItems[i].Name != "BridgeStatus") lvi.SubItems[i].ForeColor = System.Drawing.Color.Black;
                        break;
                    case (EVirtualItem.eBridgeStatus.BadGood):
                        if (ServerType == UAServerCreator.ServerType.Database)
                            lvi.ImageIndex = IconLookup["OpcItem_Database_good_bad"]; //good bad icon
                        else
                            lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Bad"];
                        // The mixed statuses show a warning glyph in a narrow font instead of
                        // WingDings, in dark goldenrod.
                        lvi.SubItems["BridgeStatus"].Font = WingDings.ArielNarrowFont;
                        lvi.SubItems["BridgeStatus"].Text = WingDings.WarningChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = System.Drawing.Color.DarkGoldenrod;

                        for (int i = 0; i < lvi.SubItems.Count; i++)
                            if (lvi.SubItems[i].Name != "BridgeStatus") lvi.SubItems[i].ForeColor = System.Drawing.Color.Red;
                        break;
                    case (EVirtualItem.eBridgeStatus.GoodBad):
                        if (ServerType == UAServerCreator.ServerType.Database)
                            lvi.ImageIndex = IconLookup["OpcItem_Database_bad_good"]; //bad good icon
                        else
                            lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Good"];

                        lvi.SubItems["BridgeStatus"].Font = WingDings.ArielNarrowFont;
                        lvi.SubItems["BridgeStatus"].Text = WingDings.WarningChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = System.Drawing.Color.DarkGoldenrod;

                        for (int i = 0; i < lvi.SubItems.Count; i++)
                            if (lvi.SubItems[i].Name != "BridgeStatus") lvi.SubItems[i].ForeColor = System.Drawing.Color.Red;
                        break;
                    case (EVirtualItem.eBridgeStatus.BadBad):
                        if (ServerType == UAServerCreator.ServerType.Database)
                            lvi.ImageIndex = IconLookup["OpcItem_Database_bad_bad"]; //bad bad icon
                        else
                            lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Bad"];
                    
                        lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                        lvi.SubItems["BridgeStatus"].Text = WingDings.FailChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = System.Drawing.Color.Red;

                        for (int i = 0; i < lvi.SubItems.Count; i++)
                            if (lvi.SubItems[i].Name != "BridgeStatus") lvi.SubItems[i].ForeColor = System.Drawing.Color.Red;
                        break;
                    // Any status value outside the four named cases is shown like BadBad.
                    default:
                        if (ServerType == UAServerCreator.ServerType.Database)
                            lvi.ImageIndex = IconLookup["OpcItem_Database_bad_bad"]; //bad bad icon
                        else
                            lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Bad"];
                        lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                        lvi.SubItems["BridgeStatus"].Text = WingDings.FailChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = System.Drawing.Color.Red;

                        for (int i = 0; i < lvi.SubItems.Count; i++)
                            if (lvi.SubItems[i].Name != "BridgeStatus") lvi.SubItems[i].ForeColor = System.Drawing.Color.Red;
                        break;
                }

            // The pattern check makes sure Value is a bool before the cast, so a missing or
            // non-bool value is ignored. A disabled item gets the stop icon, which takes priority
            // over both the bridge icons and the paused check.
            if (((attributelist["Enabled"] as EItem)?.Properties.Value is bool) && ((bool)(attributelist["Enabled"] as EItem)?.Properties.Value == false))
            {
                lvi.ImageIndex = IconLookup["player_stop"];
            }
            else if ((attributelist["Paused"] as EItem)?.Properties.Value is bool && ((bool)(attributelist["Paused"] as EItem)?.Properties.Value == true))
            {
                // The pause icon is used only when the item is not disabled and Paused is true. It
                // replaces any bridge icon chosen above, but the cell glyphs and colors stay.
                lvi.ImageIndex = IconLookup["player_pause"];
            }
        }
        #pragma warning restore IDE0060 // Remove unused parameter
        #endregion Virtual Listview for Calculations associated with UA Server Tabs
    }
    #pragma warning restore IDE1006 
}
