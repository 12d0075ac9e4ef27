/*
 * Builds the rows of a virtual WinForms list view from monitored item objects, with the set and
 * order of columns chosen by the list view type. CreateVirtualListViewItem fills the RealTime and
 * Calculated layouts itself and passes Bridge and Archive rows to
 * CreateVirtualListViewCalculationItem. That method has a side-by-side source/destination layout
 * for plain bridges and a combined layout for everything else. Each row is a run of named
 * sub-items added in column order, then handed to SetListviewIcons, and finally switched to
 * per-cell styling. GetStatusCodeString formats the quality cell of the real-time layout.
 */
#region Using Directives
using CommonInterfaces;
using Debugging;

using System;
using System.Linq;
using System.Windows.Forms;

using Resources;
using Resources.Extensions;
#endregion

namespace OPCExpert
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Returns null at once for a null item; otherwise the result is never null for RealTime or
		/// Calculated. Column position comes only from the order of the Add calls, because the
		/// item's own Text fills the first cell and each Add appends one cell to the right. Status
		/// therefore lands in the second column. The index argument matters only for Bridge and
		/// Archive, which forward it.
		/// </summary>
		private ListViewItem CreateVirtualListViewItem(ListViewTypes lvtype, EItem eItem,
		        int index)
		{
		    if (eItem == null)
		        return null;

		    ListViewItem item = new ListViewItem();

		    switch (lvtype)
		    {
		        // The real-time layout has twelve cells after the item text, with Natural_Order
		        // last. Moving an Add call shifts every later column, so any code that reads cells
		        // by position must change with it.
		        case ListViewTypes.RealTime:
		        {
		            ListViewGroup listViewGroup = new ListViewGroup();
		            item.Text = "";

		                //Create the SubItems
		                //Status
		                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = "";
		                subItem.Name = "Status";
		                item.SubItems.Add(subItem);
		                //Alarm
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = "";
		                subItem.Name = "Alarm";
		                item.SubItems.Add(subItem);
		                //Computer Name
		                subItem = new ListViewItem.ListViewSubItem();
		                // Server is dereferenced without a check, so a real-time item must have a
		                // server. Only the computer may be missing, and then the cell shows "N/A".
		                if (eItem.Server.Computer != null)
		                    subItem.Text = eItem.Server.Computer.UserFriendlyName;
		                else
		                    subItem.Text = "N/A";
		                subItem.Name = "ComputerName";
		                item.SubItems.Add(subItem);
		                //Server Name
		                subItem = new ListViewItem.ListViewSubItem();
		                // Unlike the Calculated layout, this layout takes the server and item
		                // columns from GetIdentifier and GetItemIdentifier rather than from
		                // display names or node ids.
		                subItem.Text = eItem.Server.GetIdentifier();
		                subItem.Name = "ServerName";
		                item.SubItems.Add(subItem);
		                //Item Id
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = eItem.GetItemIdentifier();
		                subItem.Name = "Item_Id";
		                item.SubItems.Add(subItem);
		                //Item Name
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = eItem.UserFriendlyName;
		                subItem.Name = "Item_Name";
		                item.SubItems.Add(subItem);


		                if (eItem.Server.Computer != null)
		                    listViewGroup.Name = eItem.Server.Computer.UserFriendlyName;
		                else
		                    listViewGroup.Name = "N/A";

		                listViewGroup.Header = eItem.Server.UserFriendlyName;
		                // A ListViewItem's Name is the key that ListView.Items uses for lookups by
		                // key. Here the browse path is that key, while the tooltip shows the
		                // friendly name.
		                item.Name = eItem.BrowsePath;
		                item.ToolTipText = eItem.UserFriendlyName;

		                //Value
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem = new ListViewItem.ListViewSubItem();
		                // If a value cannot be turned into text, the browse path and the full
		                // exception are logged and the cell keeps no text. The row is still built,
		                // so one bad value does not stop the whole list.
		                try
		                {
		                    subItem.Text = eItem.Properties.GetValueAsString();
		                }
		                catch (Exception valueEx)
		                {
		                    LogTrace.WriteError("An error occurred trying to display the value for item: " + eItem?.BrowsePath);
		                    LogTrace.WriteError("Error: " + valueEx.ToString());
		                }


		                subItem.Name = "Value";
		                item.SubItems.Add(subItem);
		                //TimeStamp_Source
		                subItem = new ListViewItem.ListViewSubItem();
		                // The timestamp is converted to local time and formatted with the current
		                // culture's long time pattern, so the date part is not shown.
		                subItem.Text = eItem.Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
		                subItem.Name = "TimeStamp_Source";
		                item.SubItems.Add(subItem);
		                //Quality
		                subItem = new ListViewItem.ListViewSubItem();
		                // eItem has the static type EItem, so the compiler picks the EItem
		                // overload of GetStatusCodeString even when the object is a UAItem at run
		                // time.
		                subItem.Text = GetStatusCodeString(eItem);
		                subItem.Name = "Quality";
		                item.SubItems.Add(subItem);
		                //Update Rate
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = Utilities.TimeToEngineeringUnitDisplay(eItem.Properties.UpdateRate);
		                subItem.Name = "Update_Rate";
		                item.SubItems.Add(subItem);
		                //Data Type
		                subItem = new ListViewItem.ListViewSubItem();
		                // Two marker types stand for states rather than real data types and get
		                // fixed texts. For any other type, only the last dot-separated part of its
		                // name is kept: "System.Int32" splits into "System" and "Int32", and
		                // "Int32" is shown. A name with no dot comes back whole.
		                if (eItem.Properties.DataType != null)
		                {
		                    if (eItem.Properties.DataType == typeof(EItem.UnknownType))
		                        subItem.Text = "Unknown type";
		                    else if (eItem.Properties.DataType == typeof(EItem.NoReply))
		                        subItem.Text = "No reply from OPC Server";
		                    else
		                    {
		                        string name = eItem.Properties.DataType.ToString();
		                        string[] tokens = name.Split(new char[] {'.'});
		                        if (tokens.Count() > 0)
		                            subItem.Text = tokens[tokens.Count() - 1];
		                    }
		                }
		                else
		                {
		                    subItem.Text = sWaitingforCallback;
		                }
		                subItem.Name = "Data_Type";
		                item.SubItems.Add(subItem);
		                //Update Count
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = eItem.Properties.UpdateCount.ToString();
		                subItem.Name = "Update_Count";
		                item.SubItems.Add(subItem);
		                //Natural Order
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = eItem.Properties.NaturalOrder.ToString();
		                subItem.Name = "Natural_Order";
		                item.SubItems.Add(subItem);

		                // SetListviewIcons runs only after every cell exists, and per-cell styling
		                // is turned on last. With UseItemStyleForSubItems false, WinForms draws
		                // each cell with its own colours and font instead of the row's.
		                SetListviewIcons(eItem, item);
		                item.UseItemStyleForSubItems = false;
		            break;
		            }
		        // The calculated layout matches the real-time one with four differences. It has no
		        // Natural_Order column and formats quality through Opc.Da.Quality. It takes the
		        // server column from the friendly name and the item id from the node id or the
		        // browse path. Its value call is not wrapped, so an exception there leaves this
		        // method.
		        case ListViewTypes.Calculated:
		        {
		            ListViewGroup listViewGroup = new ListViewGroup();
		            item.Text = "";

		                //Create the SubItems
		                //Status
		                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = "";
		                subItem.Name = "Status";
		                item.SubItems.Add(subItem);
		                //Alarm
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = "";
		                subItem.Name = "Alarm";
		                item.SubItems.Add(subItem);
		                //Computer Name
		                subItem = new ListViewItem.ListViewSubItem();
		                if (eItem.Server.Computer != null)
		                    subItem.Text = eItem.Server.Computer.UserFriendlyName;
		                else
		                    subItem.Text = "N/A";
		                subItem.Name = "ComputerName";
		                item.SubItems.Add(subItem);
		                //Server Name
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = eItem.Server.UserFriendlyName;
		                subItem.Name = "ServerName";
		                item.SubItems.Add(subItem);
		                //Item Id
		                subItem = new ListViewItem.ListViewSubItem();
		                // UA items show their node id in text form; all other items show their
		                // browse path.
		                subItem.Text = eItem is UAItem ? (eItem as UAItem).Item.NodeId.ToString() : eItem.BrowsePath;
		                subItem.Name = "Item_Id";
		                item.SubItems.Add(subItem);
		                //Item Name
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = eItem.UserFriendlyName;
		                subItem.Name = "Item_Name";
		                item.SubItems.Add(subItem);

		                if (eItem.Server.Computer != null)
		                    listViewGroup.Name = eItem.Server.Computer.UserFriendlyName;
		                else
		                    listViewGroup.Name = "N/A";

		                listViewGroup.Header = eItem.Server.UserFriendlyName;
		                item.Name = eItem.BrowsePath;
		                item.ToolTipText = eItem.UserFriendlyName;

		                //Value
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = eItem.Properties.GetValueAsString();
		                subItem.Name = "Value";
		                item.SubItems.Add(subItem);
		                //TimeStamp_Source
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = eItem.Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
		                subItem.Name = "TimeStamp_Source";
		                item.SubItems.Add(subItem);
		                //Quality
		                subItem = new ListViewItem.ListViewSubItem();
                        // GetQuality is read twice. Its value, cast to short, gives the
                        // Opc.Da.Quality text, and the raw number follows in parentheses.
                        subItem.Text = new Opc.Da.Quality((short)eItem.Properties.GetQuality()).ToString() + " (" + eItem.Properties.GetQuality().ToString() + ")";
		                subItem.Name = "Quality";
		                item.SubItems.Add(subItem);
		                //Update Rate
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = Utilities.TimeToEngineeringUnitDisplay(eItem.Properties.UpdateRate);
		                subItem.Name = "Update_Rate";
		                item.SubItems.Add(subItem);
		                //Data Type
		                subItem = new ListViewItem.ListViewSubItem();
		                if (eItem.Properties.DataType != null)
		                {
		                    if (eItem.Properties.DataType == typeof(EItem.UnknownType))
		                        subItem.Text = "Unknown type";
		                    else if (eItem.Properties.DataType == typeof(EItem.NoReply))
		                        subItem.Text = "No reply from OPC Server";
		                    else
		                    {
		                        string name = eItem.Properties.DataType.ToString();
		                        string[] tokens = name.Split(new char[] {'.'});
		                        if (tokens.Count() > 0)
		                            subItem.Text = tokens[tokens.Count() - 1];
		                    }
		                }
		                else
		                {
		                    subItem.Text = sWaitingforCallback;
		                }
		                subItem.Name = "Data_Type";
		                item.SubItems.Add(subItem);
		                //Update Count
		                subItem = new ListViewItem.ListViewSubItem();
		                subItem.Text = eItem.Properties.UpdateCount.ToString();
		                subItem.Name = "Update_Count";
		                item.SubItems.Add(subItem);

		                // The as-cast yields null when eItem is not an EVirtualItem, and
		                // SetListviewIcons then receives null for the item.
		                SetListviewIcons(eItem as EVirtualItem, item);
		                item.UseItemStyleForSubItems = false;
		            break;
		            }
		        // The as-cast makes a non-virtual item null. CreateVirtualListViewCalculationItem
		        // then returns null, so this method returns null for Bridge or Archive rows of
		        // ordinary items.
		        case ListViewTypes.Bridge:
		            item = CreateVirtualListViewCalculationItem(eItem as EVirtualItem, index);
		            break;
		        // A BridgeBETA row, like any type not listed, is returned as a blank item with no
		        // cells beyond the empty text.
		        case ListViewTypes.BridgeBETA:
		            break;
		        case ListViewTypes.Archive:
		            item = CreateVirtualListViewCalculationItem(eItem as EVirtualItem, index);
		            break;
		    }
		    return item;
		}

	    /// <summary>
	    /// The quality text always starts with the status code's own text. If the server URL ends
	    /// in "/OpcExpert" in any letter case and FlagBits is non-zero, the flag bits follow in
	    /// decimal. Otherwise the full code follows in hex, so a Code of 255 gives " (0xFF)". Url
	    /// must not be null.
	    /// </summary>
	    private string GetStatusCodeString(Resources.UAItem item)
	    {
	        string StatusCode = "";
	        if (item.Server.Url.ToLower().EndsWith("/OpcExpert".ToLower()) && item.Properties.StatusCode.FlagBits != 0)
	        {
	            StatusCode = item.Properties.StatusCode.ToString();
	            StatusCode = StatusCode + " (" + item.Properties.StatusCode.FlagBits.ToString() + ")";
	        }
	        else
	            StatusCode = item.Properties.StatusCode.ToString() + " (0x" + item.Properties.StatusCode.Code.ToString("X") + ")";
	        return StatusCode;
	    }

	    /// <summary>
	    /// Same rule as the UAItem overload, for items typed as EItem. This is the overload the
	    /// real-time layout reaches through overload resolution.
	    /// </summary>
	    private string GetStatusCodeString(Resources.EItem item)
	    {
	        string StatusCode = "";
	        if (item.Server.Url.ToLower().EndsWith("/OpcExpert".ToLower()) && item.Properties.StatusCode.FlagBits != 0)
	        {
	            StatusCode = item.Properties.StatusCode.ToString();
	            StatusCode = StatusCode + " (" + item.Properties.StatusCode.FlagBits.ToString() + ")";
	        }
	        else
	            StatusCode = item.Properties.StatusCode.ToString() + " (0x" + item.Properties.StatusCode.Code.ToString("X") + ")";
	        return StatusCode;
	    }
	        
		/// <summary>
		/// Returns null for a null item. Bridges with no calculator that are not archiving get
		/// paired source and destination columns. Every other virtual item gets one combined set of
		/// columns whose text depends on whether it is a bridge and on its inputs and destination.
		/// Both layouts read the first input and assume InputItems has at least one entry wherever
		/// they index it.
		/// </summary>
		private ListViewItem CreateVirtualListViewCalculationItem(EVirtualItem eItem, int index)
		{
		    if (eItem == null)
		        return null;

		    ListViewItem item;
		    // Archiving overrides the plain-bridge layout: an archiving bridge falls to the
		    // combined layout below.
		    if (eItem.bBridgewithoutCalculator && !eItem.Archiving)
		    {
		        item = new ListViewItem();
		        // vi is the same object as eItem.
		        EVirtualItem vi = eItem;

		        item.Text = "";
		        item.Text = "";

		        //Create the SubItems
		        //Status
		        ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = "";
		        subItem.Name = "Status";
		        item.SubItems.Add(subItem);
		        //Alarm
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = "";
		        subItem.Name = "Alarm";
		        item.SubItems.Add(subItem);
		        //Row Number
		        subItem = new ListViewItem.ListViewSubItem();
		        // index is zero-based and the column is one-based, so the row at index 0 shows
		        // "1".
		        subItem.Text = (index + 1).ToString();
		        subItem.Name = "Row_Number";
		        item.SubItems.Add(subItem);
		        //Source Computer Name
		        subItem = new ListViewItem.ListViewSubItem();
		        // The test and the text both use the first input's server. When that server has
		        // no computer, the cell shows "N/A".
		        if ((eItem.InputItems[0] as Resources.EItem).Server.Computer != null)
		            subItem.Text = (eItem.InputItems[0] as Resources.EItem).Server.Computer.UserFriendlyName;
		        else
		            subItem.Text = "N/A";
		        subItem.Name = "SourceComputerName";
		        item.SubItems.Add(subItem);
		        //Destination Computer Name
		        subItem = new ListViewItem.ListViewSubItem();
		        // The destination must exist and have a server; only a missing computer is
		        // tolerated and shown as "N/A".
		        if (eItem.DestinationItem.Server.Computer != null)
		            subItem.Text = eItem.DestinationItem.Server.Computer.UserFriendlyName;
		        else
		            subItem.Text = "N/A";
		        subItem.Name = "DestinationComputerName";
		        item.SubItems.Add(subItem);
		        //Source Server Name
		        subItem = new ListViewItem.ListViewSubItem();
		        // The first input is cast to EItem. If it is any other type, the cast yields null
		        // and the member access throws a NullReferenceException, so this layout needs an
		        // item-level source.
		        subItem.Text = (eItem.InputItems[0] as Resources.EItem).Server.UserFriendlyName;
		        subItem.Name = "SourceServerName";
		        item.SubItems.Add(subItem);
		        //Destination Server Name
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = eItem.DestinationItem.Server.UserFriendlyName;
		        subItem.Name = "DestinationServerName";
		        item.SubItems.Add(subItem);
		        //Source Item Id
		        subItem = new ListViewItem.ListViewSubItem();
		        // Same choice as the Calculated layout: a node id for UA inputs, otherwise the
		        // browse path. It is made separately for the source and the destination.
		        subItem.Text = eItem.InputItems[0] is UAItem ? (eItem.InputItems[0] as UAItem).Item.NodeId.ToString() : (eItem.InputItems[0] as Resources.EItem).BrowsePath;
		        subItem.Name = "SourceItem_Id";
		        item.SubItems.Add(subItem);
		        //Destination Item Id
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = eItem.DestinationItem is UAItem ? (eItem.DestinationItem as UAItem).Item.NodeId.ToString() : eItem.DestinationItem.BrowsePath;
		        subItem.Name = "DestinationItem_Id";
		        item.SubItems.Add(subItem);
		        //Source Item Name
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = (eItem.InputItems[0] as Resources.EItem).UserFriendlyName;
		        subItem.Name = "SourceItem_Name";
		        item.SubItems.Add(subItem);
		        //Destination Item Name
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = eItem.DestinationItem.UserFriendlyName;
		        subItem.Name = "DestinationItem_Name";
		        item.SubItems.Add(subItem);
		        //Source Value
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = (eItem.InputItems[0] as Resources.EItem).Properties.GetValueAsString();
		        subItem.Name = "SourceValue";
		        item.SubItems.Add(subItem);
		        //Destination Value
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = eItem.DestinationItem.Properties.GetValueAsString();
		        subItem.Name = "DestinationValue";
		        item.SubItems.Add(subItem);
		        //Source TimeStamp_Source
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = (eItem.InputItems[0] as Resources.EItem).Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
		        subItem.Name = "SourceTimeStamp_Source";
		        item.SubItems.Add(subItem);
		        //Destination TimeStamp_Source
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = eItem.DestinationItem.Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
		        subItem.Name = "DestinationTimeStamp_Source";
		        item.SubItems.Add(subItem);
		        //Source Quality
		        subItem = new ListViewItem.ListViewSubItem();
                // Source and destination quality use the same format: the Opc.Da.Quality text
                // followed by the raw quality number in parentheses.
                subItem.Text = new Opc.Da.Quality((short)(eItem.InputItems[0] as Resources.EItem).Properties.GetQuality()).ToString() + " (" + (eItem.InputItems[0] as Resources.EItem).Properties.GetQuality().ToString() + ")";
		        subItem.Name = "SourceQuality";
		        item.SubItems.Add(subItem);
		        //Destination Quality
		        subItem = new ListViewItem.ListViewSubItem();
                subItem.Text = new Opc.Da.Quality((short)eItem.DestinationItem.Properties.GetQuality()).ToString() + " (" + eItem.DestinationItem.Properties.GetQuality().ToString() + ")";
		        subItem.Name = "DestinationQuality";
		        item.SubItems.Add(subItem);
		        //Update Rate
		        subItem = new ListViewItem.ListViewSubItem();
		        // There is one update-rate column, and it comes from the bridge item itself rather
		        // than from either endpoint.
		        subItem.Text = Utilities.TimeToEngineeringUnitDisplay(eItem.Properties.UpdateRate);
		        subItem.Name = "Update_Rate";
		        item.SubItems.Add(subItem);
		        //Source Data Type
		        subItem = new ListViewItem.ListViewSubItem();
		        // The data type is shortened the same way as in the other layouts, to the last
		        // dot-separated part of the type name, with the same marker texts and waiting
		        // text.
		        if ((eItem.InputItems[0] as Resources.EItem).Properties.DataType != null)
		        {
		            if ((eItem.InputItems[0] as Resources.EItem).Properties.DataType == typeof(EItem.UnknownType))
		                subItem.Text = "Unknown type";
		            else if ((eItem.InputItems[0] as Resources.EItem).Properties.DataType == typeof(EItem.NoReply))
		                subItem.Text = "No reply from OPC Server";
		            else
		            {
		                string name = (eItem.InputItems[0] as Resources.EItem).Properties.DataType.ToString();
		                string[] tokens = name.Split(new char[] {'.'});
		                if (tokens.Count() > 0)
		                    subItem.Text = tokens[tokens.Count() - 1];
		            }
		        }
		        else
		        {
		            subItem.Text = sWaitingforCallback;
		        }
		        subItem.Name = "SourceData_Type";
		        item.SubItems.Add(subItem);
		        //Destination Data Type
		        subItem = new ListViewItem.ListViewSubItem();
		        // Same shortening, applied to the destination's data type.
		        if (eItem.DestinationItem.Properties.DataType != null)
		        {
		            if (eItem.DestinationItem.Properties.DataType == typeof(EItem.UnknownType))
		                subItem.Text = "Unknown type";
		            else if (eItem.DestinationItem.Properties.DataType == typeof(EItem.NoReply))
		                subItem.Text = "No reply from OPC Server";
		            else
		            {
		                string name = eItem.DestinationItem.Properties.DataType.ToString();
		                string[] tokens = name.Split(new char[] {'.'});
		                if (tokens.Count() > 0)
		                    subItem.Text = tokens[tokens.Count() - 1];
		            }
		        }
		        else
		        {
		            subItem.Text = sWaitingforCallback;
		        }
		        subItem.Name = "DestinationData_Type";
		        item.SubItems.Add(subItem);

		        // Called after all paired cells exist, with the bridge item itself rather than
		        // either endpoint.
		        SetListviewIcons(vi, item);
		        item.UseItemStyleForSubItems = false;

		    }
		    else
		    {
		        // The combined layout covers calculators, archiving items and bridges that have a
		        // calculator. The computer, server and item-id columns each take their text from
		        // the first case that matches: bridge, then has a destination, then (for the
		        // computer column only) archiving, then exactly one input, then the
		        // "<Calculation>" text.
		        item = new ListViewItem();
		        EVirtualItem vi = eItem;

		        item.Text = "";

		        //Create the SubItems
		        //Status
		        ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = "";
		        subItem.Name = "Status";
		        item.SubItems.Add(subItem);
		        //Alarm
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = "";
		        subItem.Name = "Alarm";
		        item.SubItems.Add(subItem);
		        //Computer Name
		        subItem = new ListViewItem.ListViewSubItem();
		        // A bridge's source may be a whole server or a single item. For a server source,
		        // the computer comes from the server; for an item source, it comes from the item's
		        // server. A destination without a computer shows "N/A", but the source's computer
		        // is not checked.
		        if (vi.IsBridge)
		        {
		            if (vi.InputItems[0] is Resources.EServer)
		            {
		                subItem.Text = (vi.InputItems[0] as Resources.EServer).Computer.UserFriendlyName + " --> " +
		                               (vi.DestinationItem.Server.Computer != null ? vi.DestinationItem.Server.Computer.UserFriendlyName : "N/A");
		            }
		            else
		            {
		                if (vi.DestinationItem.Server.Computer == null)
		                    subItem.Text = (vi.InputItems[0] as Resources.EItem).Server.Computer.UserFriendlyName + " --> " +
		                                   "N/A";
		                else
		                    subItem.Text = (vi.InputItems[0] as Resources.EItem).Server.Computer.UserFriendlyName + " --> " +
		                                   vi.DestinationItem.Server.Computer.UserFriendlyName;
		            }
		        }
		        else
		        {
		            // Traced: a calculation with two inputs, no destination and no archiving shows
		            // "<Calculation>". The same calculation with archiving on shows "<Calculation>
		            // -- > N/A".
		            if (vi.DestinationItem != null)
		            {
		                subItem.Text = "<Calculation> -- > " + (vi.DestinationItem.Server.Computer != null ? vi.DestinationItem.Server.Computer.UserFriendlyName : "N/A");
		            }
		            else if (vi.Archiving)
		            {
		                subItem.Text = "<Calculation> -- > " + "N/A";
		            }
		            else if (vi.InputItems.Count() == 1)
		            {
		                // With exactly one input, the column shows the computer that input belongs
		                // to. For an EComputer input that is the input itself; for a server it is
		                // the server's computer; anything else is treated as an EItem and its
		                // server's computer is used.
		                if (vi.InputItems[0] is Resources.EComputer)
		                {
		                    subItem.Text = (vi.InputItems[0] as Resources.EComputer).UserFriendlyName;
		                }
		                else if (vi.InputItems[0] is Resources.EServer)
		                {
		                    subItem.Text = (vi.InputItems[0] as Resources.EServer).Computer.UserFriendlyName;
		                }
		                else
		                {
		                    subItem.Text = (vi.InputItems[0] as Resources.EItem).Server.Computer.UserFriendlyName;
		                }
		            }
		            else
		            {
		                subItem.Text = "<Calculation>";
		            }
		        }
		        subItem.Name = "ComputerName";
		        item.Text = "";
		        item.SubItems.Add(subItem);
		        //Server Name
		        subItem = new ListViewItem.ListViewSubItem();
		        // For bridges, the server column is "source --> destination". The source is the
		        // input server's own name, or the server of the input item.
		        if (vi.IsBridge)
		        {
		            if (vi.InputItems[0] is Resources.EServer)
		            {
		                if (vi.Archiving)
		                    subItem.Text = vi.InputItems[0].UserFriendlyName + " --> " + vi.DestinationItem.Server.UserFriendlyName;
		                else
		                    subItem.Text = vi.InputItems[0].UserFriendlyName + " --> " + vi.DestinationItem.Server.UserFriendlyName;
		            }
		            else
		            {
		                subItem.Text = (vi.InputItems[0] as Resources.EItem).Server.UserFriendlyName + " --> " +
		                               vi.DestinationItem.Server.UserFriendlyName;
		            }
		        }
		        else
		        {
		            // This chain has no archiving step. An archiving item with no destination and
		            // one EItem input therefore shows "<Calculation> -- > N/A" as its computer but
		            // its input's server name here.
		            if (vi.DestinationItem != null)
		            {
		                subItem.Text = "<Calculation> -- > " + vi.DestinationItem.Server.UserFriendlyName;
		            }
		            else if (vi.InputItems.Count() == 1)
		            {
		                if (vi.InputItems[0] is Resources.EComputer)
		                {
		                    // A single computer input is shown as "Diagnostics" in both the server
		                    // and item-id columns, not by a server name.
		                    subItem.Text = subItem.Text = "Diagnostics";
		                }
		                else if (vi.InputItems[0] is Resources.EServer)
		                {
		                    subItem.Text = (vi.InputItems[0] as Resources.EServer).UserFriendlyName;
		                }
		                else
		                {
		                    subItem.Text = (vi.InputItems[0] as Resources.EItem).Server.UserFriendlyName;
		                }
		            }
		            else
		            {
		                subItem.Text = "<Calculation>";
		            }
		        }
		        subItem.Name = "ServerName";
		        item.SubItems.Add(subItem);
		        // Unlike the other layouts, the friendly name is both the tooltip and the key used
		        // for lookups by key. Two virtual items with the same name therefore share a key.
		        item.ToolTipText = vi.UserFriendlyName;
		        item.Name = vi.UserFriendlyName;

		        //Item Id
		        subItem = new ListViewItem.ListViewSubItem();
		        // For a server-level bridge, the source part of the item id is the server's name,
		        // because a whole server has no browse path.
		        if (vi.IsBridge)
		        {
		            if (vi.InputItems[0] is Resources.EServer)
		            {
		                subItem.Text = (vi.InputItems[0] as Resources.EServer).UserFriendlyName + " --> " + vi.DestinationItem.BrowsePath;
		            }
		            else
		            {
		                subItem.Text = (vi.InputItems[0] as Resources.EItem).BrowsePath + " --> " + vi.DestinationItem.BrowsePath;
		            }
		        }
		        else
		        {
		            if (vi.DestinationItem != null)
		            {
		                subItem.Text = "<Calculation> -- > " + vi.DestinationItem.BrowsePath;
		            }
		            else if (vi.InputItems.Count() == 1)
		            {
		                if (vi.InputItems[0] is Resources.EComputer)
		                {
		                    subItem.Text = "Diagnostics";
		                }
		                else if (vi.InputItems[0] is Resources.EServer)
		                {
		                    subItem.Text = (vi.InputItems[0] as Resources.EServer).UserFriendlyName;
		                }
		                else
		                {
		                    subItem.Text = (vi.InputItems[0] as Resources.EItem).BrowsePath;
		                }
		            }
		            else
		            {
		                subItem.Text = "<Calculation>";
		            }
		        }
		        subItem.Name = "Item_Id";
		        item.SubItems.Add(subItem);
		        //Item Name
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = vi.UserFriendlyName;
		        subItem.Name = "Item_Name";
		        item.SubItems.Add(subItem);
		        //Value
		        subItem = new ListViewItem.ListViewSubItem();
		        // The value, timestamp, quality and update count in this layout all come from the
		        // virtual item's own properties, not from its inputs or destination.
		        subItem.Text = vi.Properties.GetValueAsString();
		        subItem.Name = "Value";
		        item.SubItems.Add(subItem);
		        //TimeStamp_Source
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = vi.Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
		        subItem.Name = "TimeStamp_Source";
		        item.SubItems.Add(subItem);
		        //Quality
		        subItem = new ListViewItem.ListViewSubItem();
                // Only the Opc.Da.Quality text is shown here, without the raw number in
                // parentheses that the other layouts add.
                subItem.Text = new Opc.Da.Quality((short)vi.Properties.GetQuality()).ToString();
		        subItem.Name = "Quality";
		        item.SubItems.Add(subItem);
		        //Update Rate
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = Utilities.TimeToEngineeringUnitDisplay(vi.Properties.UpdateRate);
		        subItem.Name = "Update_Rate";
		        item.SubItems.Add(subItem);
		        //Data Type
		        subItem = new ListViewItem.ListViewSubItem();
		        // The full type name is shown here, with no shortening and no marker-type texts.
		        // A null DataType means the first data callback has not arrived yet.
		        subItem.Text = vi.Properties.DataType?.ToString() ?? sWaitingforCallback;
		        subItem.Name = "Data_Type";
		        item.SubItems.Add(subItem);
		        //Update Count
		        subItem = new ListViewItem.ListViewSubItem();
		        subItem.Text = vi.Properties.UpdateCount.ToString();
		        subItem.Name = "Update_Count";
		        item.SubItems.Add(subItem);

		        // eItem is already an EVirtualItem here, so the icons are set from the virtual
		        // item itself.
		        SetListviewIcons(eItem, item);
		        item.UseItemStyleForSubItems = false;
		    }

		    return item;
		}
	}
}
