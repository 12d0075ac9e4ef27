/*
 * Event handlers and helpers of the main form that set up bridge list views, create virtual
 * (calculation) items and SQL archive items, check whether a calculation already exists, and
 * handle several menu, tree and drag events. The item list views run in virtual mode, and
 * m_Listviews holds the row data: it maps each ListView to the List<EItem> its rows are drawn
 * from. The context-menu handlers find their ListView through the menu's Tag and read or change
 * that map. Newly created items are subscribed on BackgroundWorker threads that run
 * BackgroundThread_Work with an argument list of method, items and update rate. Calculations are
 * stored in DataPool's CSV cache file, and the duplicate check reads the same file. A few static
 * helpers read values from WMI classes and parse quoted strings and device IDs.
 */
#region References

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static CommonInterfaces.Interfaces;
using CommonInterfaces.Modals;
using Debugging;
using Expert_Server_Configuration;
using Licensing;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;

#endregion

namespace OPCExpert
{
    public partial class MainForm
    {
        #region Private Methods

        /// <summary>
        /// Gives a ListView the twenty-column source/destination layout used for bridge items and
        /// puts it in virtual mode, so that its rows come from lv_RetrieveVirtualListViewItem
        /// rather than from Items. Does nothing when the program runs as a service, because no UI
        /// is shown then.
        /// </summary>
        private void AddBridgeListViewProperties(ListView destination)
        {
            // In service mode the list view is left exactly as it was passed in: no columns,
            // handlers or virtual mode.
            if (RunningasService) return;
            
            destination.AllowDrop = false;

            // Each header is cloned from a template column on the form, so the new list view gets
            // its own header objects, with the same width and settings, and only the text is
            // changed to say source or destination.
            ColumnHeader SourceComputerName = (ColumnHeader)ComputerName.Clone();
            SourceComputerName.Text = "Source Computer";

            ColumnHeader DestComputerName = (ColumnHeader)ComputerName.Clone();
            DestComputerName.Text = "Destination Computer";

            ColumnHeader SourceServerName = (ColumnHeader)ServerName.Clone();
            SourceServerName.Text = "Source Server";

            ColumnHeader DestServerName = (ColumnHeader)ServerName.Clone();
            DestServerName.Text = "Destination Server";

            ColumnHeader SourceItem_ID = (ColumnHeader)Item_ID.Clone();
            SourceItem_ID.Text = "Source Item ID";

            ColumnHeader DestItem_ID = (ColumnHeader)Item_ID.Clone();
            DestItem_ID.Text = "Destination Item ID";

            ColumnHeader SourceItem_Name = (ColumnHeader)Item_Name.Clone();
            SourceItem_Name.Text = "Source Item";

            ColumnHeader Destntem_Name = (ColumnHeader)Item_Name.Clone();
            Destntem_Name.Text = "Destination Item";

            ColumnHeader SourceValue = (ColumnHeader)Value.Clone();
            SourceValue.Text = "Source Value";

            ColumnHeader DestValue = (ColumnHeader)Value.Clone();
            DestValue.Text = "Destination Value";

            ColumnHeader SourceTS = (ColumnHeader)TimeStamp_Source.Clone();
            SourceTS.Text = "Source TimeStamp";

            ColumnHeader DestTS = (ColumnHeader)TimeStamp_Source.Clone();
            DestTS.Text = "Destination TimeStamp";

            ColumnHeader SourceQuality = (ColumnHeader)Quality.Clone();
            SourceQuality.Text = "Source Quality";

            ColumnHeader DestQuality = (ColumnHeader)Quality.Clone();
            DestQuality.Text = "Destination Quality";


            ColumnHeader SourceDataType = (ColumnHeader)Data_Type.Clone();
            SourceDataType.Text = "Source Date Type";

            ColumnHeader DestDataType = (ColumnHeader)Data_Type.Clone();
            DestDataType.Text = "Destination Data Type";


            // Column order is part of the contract with the virtual-item retrieval code: three
            // status columns (icon, status, alarm), then seven source/destination pairs, then
            // update rate, then the data type pair. That makes 20 columns, so sub-items must be
            // supplied in this same order and count.
            destination.Columns.AddRange(new[]{
								       (ColumnHeader)this.m_Icon.Clone(),
									(ColumnHeader)this.Status.Clone(),
					  				(ColumnHeader)this.Alarm.Clone(),
                            		SourceComputerName,
	                        		DestComputerName,
			                		SourceServerName,
			                		DestServerName,
                                    SourceItem_ID,
                                    DestItem_ID,
                                    SourceItem_Name,
                                    Destntem_Name,
                                    SourceValue,
                                    DestValue,
                                    SourceTS,
                                    DestTS,
                                    SourceQuality,
                                    DestQuality,
                        		    (ColumnHeader)this.Update_Rate.Clone(),
                                    SourceDataType,
                                    DestDataType});

            // Docking fills the parent, and the details view with full-row selection shows each
            // bridge item as a single selectable row that uses the shared icon list and
            // right-click menu.
            destination.ContextMenuStrip = cmsRightClick;
            destination.Dock = DockStyle.Fill;
            destination.FullRowSelect = true;
            destination.Location = new System.Drawing.Point(3, 3);
            destination.Name = destination.Name;
            destination.Size = new System.Drawing.Size(688, 296);
            destination.SmallImageList = imIcons;
            destination.TabIndex = 2;
            destination.UseCompatibleStateImageBehavior = false;
            destination.View = View.Details;

            destination.ContextMenuStrip = cmsRightClick;
            destination.Dock = DockStyle.Fill;
            destination.FullRowSelect = true;
            destination.Location = new System.Drawing.Point(3, 3);
            destination.Name = destination.Name;
            destination.Size = new System.Drawing.Size(688, 296);
            destination.SmallImageList = imIcons;
            destination.UseCompatibleStateImageBehavior = false;
            destination.View = View.Details;
            // With VirtualListSize starting at 0 the list shows no rows until other code sets the
            // size to match the list stored for this view in m_Listviews. cm_Delete_Click does
            // this after removing rows, for example.
            destination.VirtualMode = true;
            destination.VirtualListSize = 0;
            // Row retrieval, search, drag and key handling are shared with the form's other item
            // list views, so a bridge view acts like them.
            destination.RetrieveVirtualItem += this.lv_RetrieveVirtualListViewItem;
            destination.SearchForVirtualItem += this.lv_SearchForVirtualListViewItem;
            destination.DragEnter += this.lvRealTimeItems_DragEnter;
            destination.DragOver += this.lvSubscribedItems_DragOver;
            destination.DragLeave += this.lvSubscribedItems_DragLeave;
            destination.KeyDown += this.ListView_KeyDown;

            // DoubleBuffered is a protected property of Control, so reflection is needed to switch
            // it on from outside the ListView class. It cuts flicker when many virtual rows are
            // repainted.
            Type type = destination.GetType();
            System.Reflection.PropertyInfo pi = type.GetProperty("DoubleBuffered",
                                                                 System.Reflection.BindingFlags.NonPublic |
                                                                 System.Reflection.BindingFlags.Instance);
            pi.SetValue(destination, true, null);
        }

        /// <summary>
        /// Builds the same twenty-column, virtual-mode bridge layout as
        /// AddBridgeListViewProperties, with the same early return in service mode.
        /// </summary>
        private void AddBridgeListViewPropertiesBETA(ListView destination)
        {
            if (RunningasService) return;

            destination.AllowDrop = false;

            ColumnHeader SourceComputerName = (ColumnHeader)ComputerName.Clone();
            SourceComputerName.Text = "Source Computer";

            ColumnHeader DestComputerName = (ColumnHeader)ComputerName.Clone();
            DestComputerName.Text = "Destination Computer";

            ColumnHeader SourceServerName = (ColumnHeader)ServerName.Clone();
            SourceServerName.Text = "Source Server";

            ColumnHeader DestServerName = (ColumnHeader)ServerName.Clone();
            DestServerName.Text = "Destination Server";

            ColumnHeader SourceItem_ID = (ColumnHeader)Item_ID.Clone();
            SourceItem_ID.Text = "Source Item ID";

            ColumnHeader DestItem_ID = (ColumnHeader)Item_ID.Clone();
            DestItem_ID.Text = "Destination Item ID";

            ColumnHeader SourceItem_Name = (ColumnHeader)Item_Name.Clone();
            SourceItem_Name.Text = "Source Item";

            ColumnHeader Destntem_Name = (ColumnHeader)Item_Name.Clone();
            Destntem_Name.Text = "Destination Item";

            ColumnHeader SourceValue = (ColumnHeader)Value.Clone();
            SourceValue.Text = "Source Value";

            ColumnHeader DestValue = (ColumnHeader)Value.Clone();
            DestValue.Text = "Destination Value";

            ColumnHeader SourceTS = (ColumnHeader)TimeStamp_Source.Clone();
            SourceTS.Text = "Source TimeStamp";

            ColumnHeader DestTS = (ColumnHeader)TimeStamp_Source.Clone();
            DestTS.Text = "Destination TimeStamp";

            ColumnHeader SourceQuality = (ColumnHeader)Quality.Clone();
            SourceQuality.Text = "Source Quality";

            ColumnHeader DestQuality = (ColumnHeader)Quality.Clone();
            DestQuality.Text = "Destination Quality";


            ColumnHeader SourceDataType = (ColumnHeader)Data_Type.Clone();
            SourceDataType.Text = "Source Date Type";

            ColumnHeader DestDataType = (ColumnHeader)Data_Type.Clone();
            DestDataType.Text = "Destination Data Type";


            destination.Columns.AddRange(new[]{
								       (ColumnHeader)this.m_Icon.Clone(),
							        	(ColumnHeader)this.Status.Clone(),
							        	(ColumnHeader)this.Alarm.Clone(),
                                        SourceComputerName,
							        	DestComputerName,
							        	SourceServerName,
							        	DestServerName,
                                        SourceItem_ID,
                                        DestItem_ID,
                                        SourceItem_Name,
                                        Destntem_Name,
                                        SourceValue,
                                        DestValue,
                                        SourceTS,
                                        DestTS,
                                        SourceQuality,
                                        DestQuality,
						        	    (ColumnHeader)this.Update_Rate.Clone(),
                                        SourceDataType,
                                        DestDataType});

            destination.ContextMenuStrip = cmsRightClick;
            destination.Dock = DockStyle.Fill;
            destination.FullRowSelect = true;
            destination.Location = new System.Drawing.Point(3, 3);
            destination.Name = destination.Name;
            destination.Size = new System.Drawing.Size(688, 296);
            destination.SmallImageList = imIcons;
            destination.TabIndex = 2;
            destination.UseCompatibleStateImageBehavior = false;
            destination.View = View.Details;

            destination.ContextMenuStrip = cmsRightClick;
            destination.Dock = DockStyle.Fill;
            destination.FullRowSelect = true;
            destination.Location = new System.Drawing.Point(3, 3);
            destination.Name = destination.Name;
            destination.Size = new System.Drawing.Size(688, 296);
            destination.SmallImageList = imIcons;
            destination.UseCompatibleStateImageBehavior = false;
            destination.View = View.Details;
            destination.VirtualMode = true;
            destination.VirtualListSize = 0;
            destination.RetrieveVirtualItem += this.lv_RetrieveVirtualListViewItem;
            destination.SearchForVirtualItem += this.lv_SearchForVirtualListViewItem;
            destination.DragEnter += this.lvRealTimeItems_DragEnter;
            destination.DragOver += this.lvSubscribedItems_DragOver;
            destination.DragLeave += this.lvSubscribedItems_DragLeave;
            destination.KeyDown += this.ListView_KeyDown;

            Type type = destination.GetType();
            System.Reflection.PropertyInfo pi = type.GetProperty("DoubleBuffered",
                                                                 System.Reflection.BindingFlags.NonPublic |
                                                                 System.Reflection.BindingFlags.Instance);
            pi.SetValue(destination, true, null);
        }
        #endregion

        #region Create/Edit/Save/Open Server Object Items

        /// <summary>
        /// Turns each given item into an SQL archive item on _sqlserver: a deep copy of the item is
        /// bridged into a virtual item whose destination is a new SQLItem, and the SQLItem is
        /// registered on the server. The virtual items are then grouped by update rate, and one
        /// background subscription is started per group.
        /// </summary>
        private void CreateArchiveItems(SQLArchiveServer _sqlserver, List<EItem> _Originalitems, bool EnableOnAdd)
        {
            SQLItem tsqlitem = null;
            Dictionary<int, List<EItem>> d_updrateitem = new Dictionary<int, List<EItem>>();
            List<EItem> items = new List<EItem>();
            // Only deep copies are bridged and archived, so the caller's original items are not
            // changed by the bridging or by setting aliases later on.
            foreach (EItem itm in _Originalitems)
            {
                items.Add(itm.DeepCopy() as EItem);
            }

            foreach (EItem i in items)
            {
                tsqlitem = new SQLItem(_sqlserver, i.UserFriendlyName);
                // Every archive item writes into the single table configured on the SQL server
                // object, and the bExpertSQLItem flag marks it as created here.
                tsqlitem.Settings.TableName = _sqlserver.TableName; //Set Table name
                tsqlitem.bExpertSQLItem = true;

                // BridgeItems can return null. The SQLItem is still tagged and added to the
                // server, but it joins no update-rate group and so is not subscribed by this
                // method.
                EVirtualItem tvirtualitem = BridgeItems(i, tsqlitem, false);
                tsqlitem.Tag = tvirtualitem;
                if (tvirtualitem != null)
                {
                    tvirtualitem.EnableOnAdd = EnableOnAdd;
                    // Items are bucketed by update rate. Rates 1000, 1000 and 500, for example,
                    // give two keys: 1000 with two virtual items and 500 with one.
                    if (d_updrateitem.ContainsKey(tvirtualitem.Properties.UpdateRate))
                    {
                        d_updrateitem[tvirtualitem.Properties.UpdateRate].Add(tvirtualitem);
                    }
                    else
                    {
                        d_updrateitem.Add(tvirtualitem.Properties.UpdateRate, new List<EItem>() { tvirtualitem });
                    }
                }

                // This runs after every item is bridged, so each virtual item collected so far
                // gets its destination alias copied from its first input item. Each virtual item
                // needs at least one input item, or InputItems[0] throws.
                foreach (KeyValuePair<int, List<EItem>> kvp in d_updrateitem)
                {
                    foreach (EVirtualItem item in kvp.Value)
                    {
                        item.DestinationItem.Alias = item.InputItems[0].Alias;
                    }
                }

                // The SQLItem is stored under its own GetItemIdentifier() key. The archive
                // server's item collection is how it is found again later.
                _sqlserver.Items.Add(tsqlitem.GetItemIdentifier(), tsqlitem);
            }

            //Start new Background Threads, one for each item group that share the same update rate
            foreach (KeyValuePair<int, List<EItem>> kvp in d_updrateitem)
            {
                // One worker per update-rate group, so in the example above two subscription
                // threads start: one for the two 1000 ms items and one for the 500 ms item.
                BackgroundWorker BW_Subscribebridge = new BackgroundWorker();
                BW_Subscribebridge.DoWork += BackgroundThread_Work;
                BW_Subscribebridge.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                // The worker argument is a positional list: the method to perform, the items to
                // act on, then the update rate. CreateVirtualItem builds it in the same order.
                List<Object> BW_ObjectMethod_Args = new List<Object>();
                BW_ObjectMethod_Args.Add(new MethodToPerform(Method.SubscribeItems));
                BW_ObjectMethod_Args.Add(kvp.Value);
                BW_ObjectMethod_Args.Add(kvp.Key);
                BW_Subscribebridge.RunWorkerAsync(BW_ObjectMethod_Args);
            }
        }


        #endregion


      
        #region Virtual Item - OPEN - Close - Save

        /// <summary>
        /// Shows or hides the bridge panel and keeps the menu item's check mark in step. Unchecking
        /// pushes the bridge splitter out to the full width of its container; checking brings the
        /// right tree forward and opens a panel beside the list.
        /// </summary>
        private void TSMI_Bridge_Click(object sender, EventArgs e)
        {
            if (TSMI_Bridge.Checked)
            {
                TSMI_Bridge.Checked = false;
                // Setting the splitter distance to the container's full width moves the splitter
                // to the far edge, so the second panel takes up almost no space.
                spList_Bridge.SplitterDistance = (spList_Bridge.Width);

                HideViewToolStripMenuItems();
            }
            else
            {
                TSMI_Bridge.Checked = true;
                tvRightTree.BringToFront();
                // If the bridge container is narrower than the top window's first panel (less 4
                // pixels), the top splitter is moved in to that width first, so the layout below
                // still has room.
                if (spList_Bridge.Width < (spTopWindows.Panel1.Width - 4))
                {
                    spTopWindows.SplitterDistance = spList_Bridge.Width;
                }

                // This leaves roughly the top window's first-panel width plus 4 pixels for the
                // second panel. With a width of 1000 and Panel1 at 300, for example, the splitter
                // goes to 696.
                spList_Bridge.SplitterDistance = (spList_Bridge.Width - spTopWindows.Panel1.Width - 4);

                HideViewToolStripMenuItems();
            }
        }

        #endregion

      

        /// <summary>
        /// Opens the editor for the first selected row of the list view that the context menu was
        /// shown for, treating that row as an EVirtualItem.
        /// </summary>
        private void Cm_Edit_Click(object sender, EventArgs e)
        {
            try
            {
                ToolStripMenuItem cm = sender as ToolStripMenuItem;
                // The menu's parent strip carries the ListView in its Tag. With no row selected,
                // SelectedIndices[0] throws, and the catch below logs it and nothing opens.
                int index = (cm.GetCurrentParent().Tag as ListView).SelectedIndices[0];
                EItem AlarmRow = m_Listviews[cm.GetCurrentParent().Tag as ListView][index];
                DisplayVirtualItem(AlarmRow as EVirtualItem, true);
            }
            catch (Exception ex)
            {
                // Error logging
                LogTrace.WriteError("16052601 - There was an error trying to edit a server virtual item. Exception: " +
                                    ex.Message);
            }
        }

        /// <summary>
        /// Removes every selected row from the list view's backing list in m_Listviews, clears the
        /// row's in-list-view flag on its Nodes tag, then shrinks the virtual list to match.
        /// </summary>
        private void cm_Delete_Click(object sender, EventArgs e)
        {
            try
            {
                ToolStripMenuItem cm = sender as ToolStripMenuItem;
                ListView destination = cm.GetCurrentParent().Tag as ListView;
                // Indices are taken from highest to lowest, so each RemoveAt leaves the lower
                // indices valid. With rows 2 and 5 selected, 5 is removed first and 2 still points
                // to the same item.
                foreach (int RowIndex in destination.SelectedIndices.Cast<int>().OrderByDescending(index => index))
                {
                    // The row's Tag is expected to be a Nodes object. Setting Inlistview to false
                    // records that the resource is no longer shown in a list view.
                    EItem AlarmRow = m_Listviews[destination][RowIndex];

                    (((Resource) AlarmRow).Tag as Nodes).Inlistview = false;
                    m_Listviews[destination].RemoveAt(RowIndex);
                }

                // In virtual mode the control holds no rows of its own, so its size must be set
                // back to the backing list's count or it would ask for rows that no longer exist.
                destination.VirtualListSize = m_Listviews[destination].Count;

                // Stale selected indices could point past the end of the shortened list, so the
                // selection is cleared.
                destination.SelectedIndices.Clear();
                      
            }
            catch (Exception ex)
            {
                // Error logging
                LogTrace.WriteError("16052601 - There was an error trying to edit a server virtual item. Exception: " +
                                    ex.Message);
            }
        }

        private void UpdateVirtualItemProperties(EVirtualItem _item)
        {
        }

      

        /// <summary>
        /// Builds an EVirtualItem from input resources, an expression and an optional destination
        /// item, sets one update rate on it and on its items, and connects its server if needed.
        /// When bSubscribe is true it starts a background subscription. Returns null if anything
        /// throws, after posting the error to the message list view.
        /// </summary>
        private EVirtualItem CreateVirtualItem(EVirtualServer server, bool bSubscribe, Type _VItemType, EItem DestinationItem,
                                             List<Resource> Items,
                                             string sVirtualName, string sExpression, string _sOutputValue, int iUpdateRate, bool _bCheckQuality, bool _bBridgeServerDisconnection, bool bCheckLastWrittenValue)
        {
            EVirtualItem VirtualItem = null;
            try
            {
                // Associate the virtual item with a virtual server - any virtual server will do this is not important.
                EVirtualServer SelectedServer = server;

                // ResourceFormUpdate is detached from the inputs and the destination while the
                // virtual item is constructed, so property changes made during construction do not
                // reach the form's update handler.
                foreach (EItem oldeitem in Items.Where(t => t is EItem))
                {
                    oldeitem.PropertyChanged -= ResourceFormUpdate;
                }

                if (DestinationItem != null)
                {
                    // Trend items are left out of every attach and detach of ResourceFormUpdate in
                    // this method.
                    if (!(DestinationItem is TrendItem)) DestinationItem.PropertyChanged -= ResourceFormUpdate;
                }

                // Map of the inputs to the virtual item.
                VirtualItem = new EVirtualItem(SelectedServer, Items, sVirtualName, _VItemType, sExpression,
                                               _sOutputValue,
                                               DestinationItem, _bCheckQuality, _bBridgeServerDisconnection, bCheckLastWrittenValue);

                // The handler is detached before it is attached, so an item that already had it
                // never ends up with it twice.
                foreach (EItem eitem in Items.Where(t => t is EItem))
                {
                    eitem.PropertyChanged += ResourceFormUpdate;
                }

                if (DestinationItem != null)
                {
                    if (!(DestinationItem is TrendItem)) DestinationItem.PropertyChanged += ResourceFormUpdate;
                }


                // The virtual item's own input list is then detached from the form handler and
                // given the virtual item's update rate. Input items that are the same objects as
                // those in Items are therefore left without the handler.
                foreach (EItem eitem in VirtualItem.InputItems.Where(t => t is EItem))
                {
                    eitem.PropertyChanged -= ResourceFormUpdate;
                    eitem.Properties.UpdateRate = iUpdateRate;
                }

                // The destination gets the same treatment: detached (unless it is a trend item)
                // and given the same update rate as the inputs.
                if (VirtualItem.DestinationItem != null)
                {
                    if (!(VirtualItem.DestinationItem is TrendItem)) VirtualItem.DestinationItem.PropertyChanged -= ResourceFormUpdate;
                    VirtualItem.DestinationItem.Properties.UpdateRate = iUpdateRate;
                }



                // Setting its properties
                VirtualItem.Properties.UpdateRate = iUpdateRate;
                // From here on, form updates are driven by the virtual item itself. Its Tag gets a
                // fresh Nodes object, which the list-view and tree code reads.
                VirtualItem.PropertyChanged += ResourceFormUpdate;
                VirtualItem.Tag = new Nodes();

                if (SelectedServer != null)
                {
                    // A null server is allowed. Otherwise it is connected here, before any
                    // subscription starts.
                    if (!SelectedServer.Connected) SelectedServer.Connect();
                }



                // A single-item subscription runs on a worker thread with the same positional
                // argument list used in CreateArchiveItems: method, item list, update rate.
                if (bSubscribe)
                {
                    // Spawn a background thread to subscribe this virtual item.
                    BackgroundWorker BW_Subscribebridge = new BackgroundWorker();
                    BW_Subscribebridge.DoWork += BackgroundThread_Work;
                    BW_Subscribebridge.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                    List<Object> BW_ObjectMethod_Args = new List<Object>();
                    BW_ObjectMethod_Args.Add(new MethodToPerform(Method.SubscribeItems));
                    BW_ObjectMethod_Args.Add(new List<EItem> { VirtualItem } );
                    BW_ObjectMethod_Args.Add(iUpdateRate);
                    BW_Subscribebridge.RunWorkerAsync(BW_ObjectMethod_Args);
                }

            }
            catch (Exception ex)
            {
                // Failures are shown in the message list view with an HRESULT from
                // Marshal.GetHRForException, rather than being thrown to the caller.
                ResourceInfo info = new ResourceInfo("N/A", "N/A");
                info.Source = "OPC Expert";
                info.Date = DateTime.Now;
                info.Description = "There was an error trying to create virtual item. Exception: " + ex.Message;
                info.MessageLevel = ResourceInfo.Level.Error;
                info.ErrorCode = (uint) Marshal.GetHRForException(ex);
                SendMessageToListView(info);

                // Callers must check for null, because a virtual item that was already constructed
                // when the exception happened is not returned.
                return null;
            }

            return VirtualItem;
        }

        /// <summary>
        /// Writes calculations to the CSV cache file. When bOverride is false and the file exists,
        /// the calculations already cached are read and appended after the new ones, so they are
        /// kept. When bOverride is true the file ends up holding only newitems.
        /// </summary>
        private void AddNewCalculationItemsToCache(List<EItem> newitems, bool bOverride)
        {

            List<EItem> justCalculations = new List<EItem>();
            // A separate list is used so that appending cached calculations never changes the
            // caller's list.
            foreach (EItem newcalculation in newitems) justCalculations.Add(newcalculation); 
            // if we made this list from scratch then overwrite existing cache file
            if (!bOverride)
            {
                
                // Loading needs a computer object made from the local computer's parent and browse
                // path, and the entire-network resource, so that cached items can be attached to
                // the right nodes.
                if (File.Exists(DataPool.CSVCacheFile))
                {
                    //we didnt make this list from scratch so this is additional calculations so add to list
                    List<Resource> resources = new List<Resource>();
                    EComputer ecomp = new EComputer(m_localcomputer.Parent, m_localcomputer.BrowsePath);
                    resources = DataPool.LoadCSVCacheItems(ecomp, m_entirenetwork);

                    if (resources != null)
                    {
                        // Only EVirtualItem entries are carried over from the cache. No duplicate
                        // check is made, so a calculation that is both new and cached appears
                        // twice.
                        foreach (EVirtualItem existingcalculation in resources.Where(t => t is EVirtualItem))
                        {
                            justCalculations.Add(existingcalculation);
                        }
                    }
                }
            }
            // The combined list is saved in one call. New items come first, then any calculations
            // kept from the cache.
            DataPool.SaveCSVCacheItems(justCalculations, false);
        }

        private void btn_CreateVItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reports whether a calculation already exists. First any item on vserv with the same
        /// user-friendly name counts as existing. After that the CSV cache is searched for a cached
        /// EVirtualItem that matches on name alone (bOnlyCheckUserfriendlyName) or on inputs,
        /// expression and destination browse path.
        /// </summary>
        public bool isCalculationAlreadyInListView(EVirtualServer vserv, string _UserfriendlyName, List<Resource> _inputitems,
                                                   EItem _DestinationItem, string _Expression, bool bOnlyCheckUserfriendlyName = false)
        {
            bool bExists = false; //Assume Virtual item doesnt already exist

            // Every value in vserv.Items must be an EItem, or the foreach cast throws.
            foreach (EItem ResourceItem in vserv.Items.Values)
            {
                if (ResourceItem.UserFriendlyName == _UserfriendlyName)
                {
                    bExists = true;
                    break;
                }
            }
            if (bExists) return bExists;

            // With no cache file the answer rests on the name check alone, which has already found
            // no match at this point.
            if (File.Exists(DataPool.CSVCacheFile))
            {
                List<Resource> Resources = new List<Resource>();
                try
                {
                    EComputer ecomp = new EComputer(m_localcomputer.Parent, m_localcomputer.BrowsePath);
                    // If loading throws, Resources stays the empty list created above, so nothing
                    // in the cache matches and the method returns false.
                    Resources = DataPool.LoadCSVCacheItems(ecomp, m_entirenetwork);
                }
                catch (Exception)
                {
                    Debugging.LogTrace.WriteError("18090718 - There was a problem trying to get the ");

                }

              

                if (Resources != null)
                {
                    foreach (Resource res in Resources)
                    {
                        // For each cached calculation the match is assumed first and then
                        // disproved by the checks below. The loop stops at the first cached item
                        // that survives them all.
                        if (res is EVirtualItem)
                        {
                            bExists = true; //Assume Virtual item already exists
                            EVirtualItem iitem = res as EVirtualItem;
                            if (!bOnlyCheckUserfriendlyName)
                            {


                                // Each requested input must appear among the cached item's inputs,
                                // so a cached item with extra inputs still matches. Input A on S1
                                // against cached inputs A on S1 and B on S2, with the same
                                // expression and no destinations, gives true.
                                foreach (Resource item in _inputitems)
                                {
                                    //Loop to check each input Item
                                    bool bcontinue = false;
                                    foreach (Resource rItem in iitem.InputItems)
                                    {
                                        // The first input with the same browse path decides the
                                        // result: both must be servers, or both items on the same
                                        // server. A mismatch there is not retried against later
                                        // inputs.
                                        if (item.BrowsePath == rItem.BrowsePath)
                                        {
                                            // Server property is not in the XML file so we have to type cast each Item in the list to figure out its type
                                            if (item is EServer && rItem is EServer) bcontinue = true;
                                            else
                                            {
                                                if (item is EItem && rItem is EItem &&
                                                    (item as EItem).Server == (rItem as EItem).Server) bcontinue = true;
                                            }

                                            break;
                                        }
                                    }
                                    if (!bcontinue)
                                    {
                                        // The item type is already validated as EItem type so check other properties to verify it is the correct item
                                        // and the correct server of origin
                                        bExists = false;
                                        break;
                                    }
                                }

                                // The expression must equal the cached OriginalExpression, and the
                                // destinations must both be null or have the same browse path. The
                                // destination's server is not compared here.
                                if (_Expression != iitem.OriginalExpression) bExists = false;
                                else if ((_DestinationItem != null) && (iitem.DestinationItem == null)) bExists = false;
                                else if ((_DestinationItem == null) && (iitem.DestinationItem != null)) bExists = false;
                                else if ((_DestinationItem != null) && (iitem.DestinationItem != null))
                                {
                                    if (_DestinationItem.BrowsePath != iitem.DestinationItem.BrowsePath) bExists = false;
                                }
                            }
                            else
                            {
                                // In name-only mode the inputs, expression and destination are
                                // ignored entirely.
                                if (iitem.UserFriendlyName != _UserfriendlyName) bExists = false;
                            }

                            if (bExists)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return bExists;
        }

        /// <summary>
        /// Same matching rules as isCalculationAlreadyInListView, but it searches the EVirtualItem
        /// rows held in every list view of m_Listviews rather than a server and the cache file. It
        /// also requires matching destination items to be on the same server.
        /// </summary>
        public bool isCalculationAlreadyInListViews(string _UserfriendlyName, List<Resource> _inputitems,
                                                   EItem _DestinationItem, string _Expression, bool bOnlyCheckUserfriendlyName)
        {
            bool bExists = false; //Assume Virtual item doesnt already exist
            // The outer loop stops as soon as any list view holds a match. An empty map, or one
            // without virtual items, gives false.
            foreach (KeyValuePair<ListView, List<EItem>> listviewitems in m_Listviews)
            {
                foreach (EItem res in listviewitems.Value)
                {
                    if (res is EVirtualItem)
                    {
                        bExists = true; //Assume Virtual item already exists
                        EVirtualItem iitem = res as EVirtualItem;
                        if (!bOnlyCheckUserfriendlyName)
                        {


                            foreach (Resource item in _inputitems)
                            {
                                //Loop to check each input Item
                                bool bcontinue = false;
                                foreach (Resource rItem in iitem.InputItems)
                                {
                                    if (item.BrowsePath == rItem.BrowsePath)
                                    {
                                        // Server property is not in the XML file so we have to type cast each Item in the list to figure out its type
                                        if (item is EServer && rItem is EServer) bcontinue = true;
                                        else
                                        {
                                            if (item is EItem && rItem is EItem &&
                                                (item as EItem).Server == (rItem as EItem).Server) bcontinue = true;
                                        }

                                        break;
                                    }
                                }
                                if (!bcontinue)
                                {
                                    // The item type is already validated as EItem type so check other properties to verify it is the correct item
                                    // and the correct server of origin
                                    bExists = false;
                                    break;
                                }
                            }

                            if (_Expression != iitem.OriginalExpression) bExists = false;
                            else if ((_DestinationItem != null) && (iitem.DestinationItem == null)) bExists = false;
                            else if ((_DestinationItem == null) && (iitem.DestinationItem != null)) bExists = false;
                            else if ((_DestinationItem != null) && (iitem.DestinationItem != null))
                            {
                                // Destinations match only if both browse path and server are
                                // equal. For example, the same tag path on two different servers
                                // counts as a different calculation.
                                if (_DestinationItem.BrowsePath != iitem.DestinationItem.BrowsePath) bExists = false;
                                else
                                {
                                    if (_DestinationItem.Server != iitem.DestinationItem.Server) bExists = false;
                                }
                            }
                        }
                        else
                        {
                            if (iitem.UserFriendlyName != _UserfriendlyName) bExists = false;
                        }

                        if (bExists)
                        {
                            break;
                        }
                    }
                }

                if (bExists)
                {
                    break;
                }
            }
            return bExists;
        }


        /// <summary>
        /// Cancel goes through the bridge menu item's click, so the panel is closed by the same
        /// toggle logic and the check mark stays in step.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            TSMI_Bridge.PerformClick();
        }


        /// <summary>
        /// While the cursor is over the form's client area during a drag, the default drag cursors
        /// are turned off. Outside the form they are used again.
        /// </summary>
        private void lb_Items_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (ClientRectangle.Contains(PointToClient(Control.MousePosition)))
                e.UseDefaultCursors = false;
            else
                e.UseDefaultCursors = true;
        }


        #region User Controls Events - Tags etc.

        /// <summary>
        /// Records which tree had focus when a node collapsed and clears that side's open flag on
        /// the node's Nodes tag. Collapsing a branch also refreshes the GUI for it.
        /// </summary>
        private void tvLeftTree_AfterCollapse(Object sender, TreeViewEventArgs e)
        {
            // If neither tree has focus, no open flag is changed and LastFocused is left as it
            // was.
            if (tvLeftTree.Focused)
            {
                LastFocused = eFocused.LeftTree;
                ((e.Node.Tag as Resource).Tag as Nodes).bLeftOpen = false;
            }
            else if (tvRightTree.Focused)
            {
                LastFocused = eFocused.RightTree;
                ((e.Node.Tag as Resource).Tag as Nodes).bRightOpen = false;
            }

            // Only EBranch nodes call SetGUI on collapse. Other node types just update their
            // flags.
            if (e.Node.Tag is EBranch) SetGUI(e.Node.Tag as Resource);
        }

        /// <summary>
        /// Runs a forced license check and returns whether the product is activated, passing the
        /// activation text out to the caller.
        /// </summary>
        private bool OpcExpertIsActivated(out string ActivationInformation)
        {
        
            // Check License.
            bool bError;

            bool isActivated = LicenseManagerStatic.ForceLicenseCheck(out ActivationInformation, out bError);
            // An error during the check shows a dialog but does not change the return value, which
            // is still whatever ForceLicenseCheck reported.
            if (bError)
            {
                CustomMessageBox.CustomShowDialog(
    "There was an error trying to get activation information." + Environment.NewLine + Environment.NewLine +
    "Please reboot the computer and try again. Contact LORSATO for further support.");
            }

            return isActivated;

        }
       
       
        #endregion

        /// <summary>
        /// Returns the text between the first two double quotes. For abc "xyz" def, firstQuote is 4
        /// and secondQuote is 8, so Substring(5, 3) gives xyz.
        /// </summary>
        private static string getValueInQuotes(string inValue)
        {
            string result = "";
            int firstQuote = 0;
            int secondQuote = 0;

            firstQuote = inValue.IndexOf("\"");
            secondQuote = inValue.IndexOf("\"", firstQuote + 1);
            // With no quotes, or only one, the computed length is negative and Substring throws
            // ArgumentOutOfRangeException. Two adjacent quotes give an empty string.
            result = inValue.Substring(firstQuote + 1, secondQuote - firstQuote - 1);
            return result;
        }

        /// <summary>
        /// Takes the last backslash-separated part of a device ID and returns what comes before its
        /// first ampersand. For A\B\C&amp;D the last part is C&amp;D and the result is C. A string
        /// with neither separator is returned unchanged.
        /// </summary>
        private static string parseSerialFromDeviceID(string deviceId)
        {
            string[] splitDeviceId = deviceId.Split(new char[] { '\\' });
            string[] serialArray;
            string serial;
            int arrayLen = splitDeviceId.Length - 1;

            serialArray = splitDeviceId[arrayLen].Split(new char[] { '&' });
            serial = serialArray[0];
            return serial;
        }

        /// <summary>
        /// Returns the first non-empty string value of one property across all instances of a WMI
        /// class, or an empty string if no instance has one.
        /// </summary>
        private static string identifier(string wmiClass, string wmiProperty)
        {
            string result = "";
            ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                // Only get the first one
                if (result == "")
                {
                    try
                    {
                        // If the property is missing or null the exception is swallowed and the
                        // next instance is tried. A value that converts to an empty string also
                        // lets the loop continue.
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes a trend entry by key under TrendDictionaryLock, the lock that guards
        /// TrendDictionary across threads. A key that is not present is simply ignored by
        /// Dictionary.Remove.
        /// </summary>
        private void RemoveTrendModal(int i)
        {
            lock (TrendDictionaryLock)
            {
                TrendDictionary.Remove(i);
            }
        }

        /// <summary>
        /// Gathers the items chosen in whichever control last had focus, groups them by their
        /// runtime type name, and, when browser trends are off, opens one trend client per type
        /// group.
        /// </summary>
        private void TS_Trend_ClickOLD(object sender, EventArgs e)
        {
            Dictionary<string, List<EItem>> d = new Dictionary<string, List<EItem>>();
            //Loop through tables and build dictionary of items selected per table
            if (this.LastFocused == eFocused.ItemListView)
            {
                try
                {
                    foreach (KeyValuePair<ListView, List<EItem>> kvp in m_Listviews)
                    {
                        // Only the list view that currently holds focus contributes rows. Selected
                        // indices index into that view's backing list in m_Listviews.
                        if (kvp.Key.Focused)
                        {
                            foreach (int index in kvp.Key.SelectedIndices)
                            {
                                EItem AlarmRow = m_Listviews[kvp.Key][index];
                                // Grouping key is the full type name, so EItem subclasses each get
                                // their own group and their own trend client.
                                if (d.ContainsKey(AlarmRow.GetType().ToString()))
                                    d[AlarmRow.GetType().ToString()].Add(AlarmRow);
                                else d.Add(AlarmRow.GetType().ToString(), new List<EItem> { AlarmRow });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("18092010 - There was an error creating a trend. Exception: " + ex.Message);
                }
            }
            else if (this.LastFocused == eFocused.LeftTree)
            {
                // The selected node of the tree is expected to carry an EItem in its Tag. This
                // branch is not inside the try block.
                EItem AlarmRow = tvLeftTree.SelectedNode.Tag as EItem;
                if (d.ContainsKey(AlarmRow.GetType().ToString()))
                    d[AlarmRow.GetType().ToString()].Add(AlarmRow);
                else d.Add(AlarmRow.GetType().ToString(), new List<EItem> { AlarmRow });
            }
            else
            {
                EItem AlarmRow = tvRightTree.SelectedNode.Tag as EItem;
                if (d.ContainsKey(AlarmRow.GetType().ToString()))
                    d[AlarmRow.GetType().ToString()].Add(AlarmRow);
                else d.Add(AlarmRow.GetType().ToString(), new List<EItem> { AlarmRow });
            }

            foreach (KeyValuePair<string, List<EItem>> kvp in d)
            {
                if (UseBrowserTrend)
                {
                    UAServerManager server;
                    if (UaServices.TryGetValue("OPC Expert Rest API UA Server", out server))
                    {
                    }
                }
                else
                {
                    // Each type group is converted by GetDataTransferItems and handed to a
                    // separate CreateNewTrendClient call.
                    CreateNewTrendClient(GetDataTransferItems(kvp.Value));
                }
            }
        }
    }
}
