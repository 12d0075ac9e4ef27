/*
 * Keeps the forward tab's column layout in WindowSettings.xml under the service directory, fills a
 * virtual ListView with forward items from ServerCreator, and keeps menus, buttons and status
 * labels in step with the Windows service and the server connection. Data flows from the
 * ColumnSetup dictionary and m_virtualItemList into rows that are built on demand in the
 * RetrieveVirtualItem handler. Scroll and resize events restart _antiSpamTimer. While that timer
 * runs, value cells of items that are not yet in _VisableItems show a placeholder, and when it
 * fires, EnableVisableItems runs. Status methods that touch controls re-invoke themselves on the
 * UI thread when they are called from another thread.
 */
using CommonInterfaces;
using Debugging;
using Expert_Server_Configuration;
using Resources;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml;

namespace UAForwardTab
{
    public partial class UAForwardTab : UserControl, ServerTab
    {
        #region Startup methods

        /// <summary>
        /// Builds the column dictionary keyed by ColumnName from the serialized List&lt;Column&gt;.
        /// Any load or parse error is logged, and if nothing usable was read, the default layout is
        /// used instead.
        /// </summary>
        private Dictionary<string, Column> LoadColumnSetup()
        {
            var ColumnSetup = new Dictionary<string, Column>();
            var columns = new List<Column>();
            var path = Path.Combine(ServerCreator.ServiceDirectory, "WindowSettings.xml");

            if (File.Exists(path))
            {
                var serializer = new XmlSerializer(columns.GetType());
                XDocument doc = null;
                try
                {
                    doc = XDocument.Load(path);
                    using (var reader = doc.CreateReader())
                    {
                        // If the root does not deserialize to a List<Column>, the "as" cast yields
                        // null and the foreach throws, so the general catch below logs it and the
                        // defaults are used.
                        columns = serializer.Deserialize(reader) as List<Column>;
                    }
                    foreach (var column in columns)
                    {
                        // A duplicate ColumnName makes Add throw. The general catch logs it, and
                        // the columns added before the duplicate are kept and returned, because
                        // the dictionary is no longer empty.
                        ColumnSetup.Add(column.ColumnName, column);
                    }
                }
                catch (XmlException xmlException)
                {
                    LogTrace.WriteError("Unable to load the window xml settings file.  Error: " + xmlException.ToString());
                }
                catch (Exception exception)
                {
                    LogTrace.WriteError("Unable to load the window xml settings file.  Error: " + exception.ToString());
                }
            }

            // This covers a missing file, an empty list and a failure before the first column was
            // added.
            if (ColumnSetup.Count == 0)
            {
                ColumnSetup = CreateDefaultColumnSetup();
            }
            return ColumnSetup;
        }

        /// <summary>
        /// Writes the values of the ColumnSetup field back to WindowSettings.xml after capturing
        /// the current on-screen column widths.
        /// </summary>
        private void SaveColumnSetup(Dictionary<string, Column> columnSetup)
        {
            var path = Path.Combine(ServerCreator.ServiceDirectory, "WindowSettings.xml");

            if (File.Exists(path))
            {
                File.WriteAllText(path, "");
            }
            else
                File.Create(path)?.Close();

            // Widths must be copied into ColumnSetup before serialization, or the file would keep
            // the widths from the last load instead of what the user resized.
            SaveColumnSizes();

            var columns = ColumnSetup.Values.ToList();
            var serializer = new XmlSerializer(columns.GetType());
            var doc = new XDocument();
            using (var writer = doc.CreateWriter())
            {
                serializer.Serialize(writer, columns);
            }
            doc.Save(path);
        }

        /// <summary>
        /// Copies each ListView column's width into the ColumnSetup entry whose key equals the
        /// column header text.
        /// </summary>
        private void SaveColumnSizes()
        {
            // A header text with no matching key throws KeyNotFoundException, which is swallowed
            // here. That stops the loop, so columns after it keep their previous widths.
            try
            {
                // Loop thru each column defined in the ColumnSetup dictionary
                for (int i = 0; i < lv_VirtualBridge.Columns.Count; i++)
                {
                    //Update the width of the column in case someone has re-sized the column in the data window
                    ColumnSetup[this.lv_VirtualBridge.Columns[i].Text].ColumnWidth = this.lv_VirtualBridge.Columns[i].Width;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Startup methods

        #region ServerCreator

        /// <summary>
        /// Loads the forward items into the list only when Initialize succeeds, but always
        /// subscribes to PropertyChanged and sets the tab captions. Each call adds another handler.
        /// </summary>
        private void InitializeServerCreator()
        {
            if (ServerCreator.Initialize())
            {
                //Populate the forward tab with forward configuration info
                var virtualItems = ServerCreator.GetForwardVirtualItems();
                // The forward virtual items are cast to the EItem base type because
                // AddListViewItems takes a List<EItem>.
                AddListViewItems(virtualItems.Cast<EItem>().ToList());
            }
            ServerCreator.PropertyChanged += ServerCreator_PropertyChanged;
            SetInterface(ServerCreator.UAServerType);
        }

        /// <summary>
        /// Labels the tab and the server menu from ServerCreator.UAServerType; for a type named X,
        /// the tab reads "X" and the menu reads "X Server".
        /// </summary>
        private void SetInterface(UAServerCreator.ServerType uAServerType)
        {
            this.tab_forward.Text = ServerCreator.UAServerType.ToString();
            serverToolStripMenuItem1.Text = ServerCreator.UAServerType.ToString() + " Server";
        }

        #endregion ServerCreator

        /// <summary>
        /// Enables Start or Stop to match the Windows service state and mirrors the Start menu item
        /// onto btn_Start.
        /// </summary>
        private void CheckServiceStatus(string text)
        {
            // Both items are cleared first so that only the one matching the current state ends up
            // enabled.
            startToolstripmenuitem.Enabled = false;
            stopToolStripMenuItem.Enabled = false;

            bool CheckStatus = false;
            // Pending and UNKNOWN states poll again at once with no delay, so this blocks the
            // calling thread until the service reports STOPPED, RUNNING, PAUSED or a value not
            // listed.
            do
            {
                CheckStatus = false;
                var status = ServerManager.ServiceStatus();
                switch (status)
                {
                    case Resources.ServiceInstallationHelpers.ServiceStatus.STOPPED:
                        this.startToolstripmenuitem.Enabled = true;
                        break;

                    case Resources.ServiceInstallationHelpers.ServiceStatus.RUNNING:
                        stopToolStripMenuItem.Enabled = true;

                        // Only a running service can have a live server connection, so the
                        // connection-state text replaces the raw status text here.
                        CheckServerConnectionStatus();
                        break;

                    case Resources.ServiceInstallationHelpers.ServiceStatus.PAUSED:
                        this.startToolstripmenuitem.Enabled = true;
                        break;

                    case Resources.ServiceInstallationHelpers.ServiceStatus.START_PENDING:
                    case Resources.ServiceInstallationHelpers.ServiceStatus.STOP_PENDING:
                    case Resources.ServiceInstallationHelpers.ServiceStatus.PAUSE_PENDING:
                    case Resources.ServiceInstallationHelpers.ServiceStatus.CONTINUE_PENDING:
                    case Resources.ServiceInstallationHelpers.ServiceStatus.UNKNOWN:
                        CheckStatus = true;
                        break;

                    default:
                        break;
                }
                btn_Start.Enabled = startToolstripmenuitem.Enabled;
                this.lbl_ServiceRuntimeStatus.Text = status.ToString();
            } while (CheckStatus);
        }

        /// <summary>
        /// Sets the connection text and the connect, disconnect, options and publish controls from
        /// the server's state. It must run on the UI thread, so a call from another thread is
        /// re-run synchronously through Invoke.
        /// </summary>
        private void CheckServerConnectionStatus()
        {
            if (lbl_ServiceRuntimeStatus.InvokeRequired)
            {
                lbl_ServiceRuntimeStatus.Invoke((MethodInvoker)delegate
                {
                    CheckServerConnectionStatus();
                });
                return;
            }

            string ServerState = "";
            // If ServerManager or its Server is null, the switch value is null and falls to
            // default, so the label is set to an empty string.
            switch (ServerManager?.Server?.State)
            {
                case EServer.ServerState.Asynchronous:
                    ServerState = "Connected and recieving updates from " + ServerCreator.ServiceName;
                    stopToolStripMenuItem.Enabled = true;
                    this.connectToolStripMenuItem.Enabled = false;
                    this.disconnectToolStripMenuItem.Enabled = true;
                    this.oPCServerOptionsToolStripMenuItem.Enabled = true;

                    // Publish is offered only while connected and only when m_itemstocommit is
                    // true.
                    if (m_itemstocommit == true) { this.btn_Publish.Enabled = true; }
                    break;

                case EServer.ServerState.Disconnected:
                case EServer.ServerState.Fail:
                case EServer.ServerState.None:
                    ServerState = "Disconnected from " + ServerCreator.ServiceName;
                    this.btn_Publish.Enabled = false;
                    this.connectToolStripMenuItem.Enabled = true;
                    this.disconnectToolStripMenuItem.Enabled = false;
                    break;

                case EServer.ServerState.Connecting:
                    ServerState = "Attempting connection...";
                    oPCServerOptionsToolStripMenuItem.Enabled = false;
                    this.btn_Publish.Enabled = false;
                    this.connectToolStripMenuItem.Enabled = false;
                    disconnectToolStripMenuItem.Enabled = true;
                    break;

                default:
                    break;
            };

            // This runs for every state, so the default branch clears the label.
            this.lbl_ServiceRuntimeStatus.Text = ServerState;
        }

        /// <summary>
        /// Refreshes the installation and runtime controls and returns true when the service is
        /// installed, or when ServerCreator is installed but neither connected nor running. The
        /// result is marshalled back from the UI thread when called elsewhere.
        /// </summary>
        private bool SetGui()
        {
            if (lbl_ServiceRuntimeStatus.InvokeRequired)
            {
                // Control.Invoke returns object, so the nested SetGui result is unboxed to bool.
                return (bool)lbl_ServiceRuntimeStatus.Invoke(new Func<bool>(() =>
                {
                    return SetGui();
                }));
            }

            bool resetTab = false;
            // With more than 1000 rows, the GUI timer interval is raised to 1000. Nothing here
            // lowers it again when the list shrinks.
            if (lv_VirtualBridge.VirtualListSize > 1000)
                t_GuiTimer.Interval = 1000;
            //Set dynamic gui controls
            lbl_Configuration.Text = "Not Windows service";
            if (ServerCreator.ServiceInstalled())
            {
                uninstallWindowsServiceToolStripMenuItem.Enabled = true;
                resetTab = true;
                lbl_Configuration.Text = "Windows service";

                CheckServiceStatus(this.ServerManager.ServiceName);
                CheckServerConnectionStatus();
            }
            else
            {
                // Connected is tested before Running. Both branches set the same controls, so
                // either one is treated as a running process outside the service manager.
                if (ServerManager.Connected)
                {
                    lbl_ServiceRuntimeStatus.Text = "Running";
                    installAsAWindowsServiceToolStripMenuItem.Enabled = true;
                    startToolstripmenuitem.Enabled = false;
                    stopToolStripMenuItem.Enabled = true;
                    CheckServerConnectionStatus();
                }
                else if (ServerManager.Running)
                {
                    lbl_ServiceRuntimeStatus.Text = "Running";
                    installAsAWindowsServiceToolStripMenuItem.Enabled = true;
                    startToolstripmenuitem.Enabled = false;
                    stopToolStripMenuItem.Enabled = true;
                    CheckServerConnectionStatus();
                }
                else if (ServerCreator.Installed)
                {
                    installAsAWindowsServiceToolStripMenuItem.Enabled = true;
                    startToolstripmenuitem.Enabled = true;
                    stopToolStripMenuItem.Enabled = false;
                    lbl_ServiceRuntimeStatus.Text = "Not running";
                    resetTab = true;
                    CheckServerConnectionStatus();
                }
            }
            btn_Start.Enabled = startToolstripmenuitem.Enabled;
            return resetTab;
        }

        /// <summary>
        /// Supports ListView type-ahead with a case-insensitive substring match on UserFriendlyName
        /// from StartIndex onward. With no match, e.Index keeps its incoming value.
        /// </summary>
        private void Lv_VirtualBridge_SearchForVirtualListViewItem(object sender, System.Windows.Forms.SearchForVirtualItemEventArgs e)
        {
            string searchtext = e.Text.ToLower();
            var index = m_virtualItemList.FindIndex(e.StartIndex, i => i.UserFriendlyName.ToLower().Contains(searchtext));
            if (index != -1)
                e.Index = index;
        }

        /// <summary>
        /// Supplies the row for a virtual index. A UAItem uses the bridge builder and an
        /// EVirtualItem uses the calculation builder, while an out-of-range index or another type
        /// leaves e.Item null.
        /// </summary>
        private void Lv_VirtualBridge_RetrieveVirtualItem(object sender, System.Windows.Forms.RetrieveVirtualItemEventArgs e)
        {
            EItem iteminfo = null;
            if (e.ItemIndex < m_virtualItemList.Count)
                iteminfo = m_virtualItemList[e.ItemIndex];
            else
            {
                iteminfo = null;
            }
            ListViewItem view = null;
            if (iteminfo is UAItem)
                view = CreateVirtualListViewBridgeItem((iteminfo as UAItem));
            else if (iteminfo is EVirtualItem)
                view = CreateVirtualListViewCalculationItem(iteminfo as EVirtualItem);

            e.Item = view;
        }

        #region Send Message

        /// <summary>
        /// Stop then Start restarts the countdown, so a burst of scroll events fires
        /// antiSpamTimer_Elapsed only once, after scrolling pauses for one interval.
        /// </summary>
        private void Lv_VirtualBridge_ScrollListener(object sender, EventArgs e)
        {
            _antiSpamTimer.Stop();
            _antiSpamTimer.Start();
        }

        /// <summary>
        /// Resizing changes which rows are visible, so it restarts the same debounce as scrolling.
        /// </summary>
        private void lv_VirtualBridge_SizeChanged(object sender, EventArgs e)
        {
            _antiSpamTimer.Stop();
            _antiSpamTimer.Start();
        }

        private void antiSpamTimer_Elapsed(object sender, EventArgs e)
        {
            // Runs once the debounce settles. Until then, value columns of rows not in
            // _VisableItems show "Updating...".
            EnableVisableItems();
        }

        /// <summary>
        /// Reports an error when the server is running but returns no live items. The text names
        /// the Archive or Bridge server from ArchiveSetup() and describes the manual disconnect and
        /// reconnect steps.
        /// </summary>
        private void emptyListViewTimer_Elapsed(object sender, EventArgs e)
        {
            var msg = new ResourceInfo("N/A", "N/A")
            {
                Source = "UA Server Tab",
                Date = DateTime.Now,
                ErrorCode = 604182787,
                MessageLevel = ResourceInfo.Level.Error,
                Description = $"OPC Expert {(ArchiveSetup() ? "Archive" : "Bridge")} Server failed to return live items for listview display (Server is still running)" +
                Environment.NewLine + Environment.NewLine + "Suggested Action: " + Environment.NewLine +
                "- Open up menu option  " + (ArchiveSetup() ? "Archive" : "Bridge") + " Server->View" + Environment.NewLine +
                "- Select the \"Disconnect\" option and wait for OPC Expert to disconnect from the server" + Environment.NewLine +
                $"- Select the \"Connect\" once it is re-enabled to reconnect to the server and refresh the live listview"
            };
            SendMessage(msg);
        }

        #endregion Send Message

        #region Bridge ViewPort Logic

        /// <summary>
        /// Finds the last row under the horizontal centre by a halving search. For example, with
        /// Top 0 and Height 400, the probe starts at y 200 and moves down by 100, 50, 25 and so on
        /// after each hit, or up after a miss.
        /// </summary>
        public void GetTopBottomVisible(ListView listView, out ListViewItem top, out ListViewItem bottom)
        {
            ListViewItem topItem = listView.TopItem;
            int y1 = listView.Top;
            int y2 = y1 + listView.Height;

            // Since Y2 is outside the ListView, reduce it to stay inside
            int y = y2;
            int stepSize2 = y2 / 2;
            int x = listView.Left + (listView.Width / 2);
            y = y1 + stepSize2;

            ListViewItem i = null;
            while (stepSize2 > 0)
            {
                stepSize2 /= 2;
                ListViewItem j = listView.GetItemAt(x, y);
                if (j == null)
                {
                    // We overshoot.  Reduce Y to stay inside
                    y -= stepSize2;
                }
                else
                {
                    // Hitting the same row twice in a row means the step no longer reaches a new
                    // row, so the search stops there.
                    if (j == i)
                        break;
                    i = j;
                    y += stepSize2;
                }
            }
            // Either we never found "j" (empty list!), or it was the last one
            top = topItem;
            // This is null if no probe landed on a row, for example in an empty list.
            bottom = i;
        }

        #endregion Bridge ViewPort Logic

        #region ListView Creation logic

        /// <summary>
        /// Builds one row, adding one subitem per ColumnSetup entry in dictionary order, except the
        /// first enabled column, which only sets the row's Name.
        /// </summary>
        private ListViewItem CreateVirtualListViewBridgeItem(UAItem bridgeiteminfo)
        {
            if (bridgeiteminfo == null)
                return null;
            var iteminfo = new ListViewItem();
            var item = GetItemInformation(bridgeiteminfo);
            // This is true when the item's identifier is not yet in _VisableItems, meaning no live
            // value has arrived for it.
            var noUpdateOccured = !_VisableItems.Any(x => x.GetItemIdentifier() == bridgeiteminfo.GetItemIdentifier());
            bool firstItem = true;
            foreach (var col in ColumnSetup)
            {
                ListViewItem.ListViewSubItem itemcolumn = new ListViewItem.ListViewSubItem();
                // A column that does not apply to this item still gets a blank light-gray cell, so
                // the cells stay aligned with the headers.
                if (!col.Value.ColumnEnabled(item))
                {
                    itemcolumn.BackColor = System.Drawing.Color.LightGray;
                    itemcolumn.Name = col.Value.ItemID;
                    itemcolumn.Text = "";
                    iteminfo.SubItems.Add(itemcolumn);
                    continue;
                }
                var col_value = col.Value.GetColumnValue(item);

                if (firstItem)
                {
                    iteminfo.Name = col.Value.ItemID;
                    firstItem = false;
                    continue;
                }
                else if (col.Value.ColumnName == "Update Rate")
                {
                    // This assumes the column value is a boxed int; any other type throws
                    // InvalidCastException.
                    itemcolumn.Text = Utilities.TimeToEngineeringUnitDisplay((int)col_value);
                    itemcolumn.Name = col.Value.ItemID;
                }
                else if (col.Value.ColumnName == "Update Count")
                {
                    itemcolumn.Text = bridgeiteminfo.Properties.UpdateCount.ToString();
                    itemcolumn.Name = col.Value.ItemID;
                }
                else if (col.Value.ColumnName == "Source Quality" || col.Value.ColumnName == "Quality")
                {
                    itemcolumn.Text = item.SourceQuality;
                    itemcolumn.Name = col.Value.ItemID;
                }
                else if (col.Value.ColumnName == "Destination Quality")
                {
                    itemcolumn.Text = item.DestinationQuality;
                    itemcolumn.Name = col.Value.ItemID;
                }
                else if ((col.Value.ColumnName == "Source Value" || col.Value.ColumnName == "Value"
                    || col.Value.ColumnName == "Destination Value"
                    || col.Value.ColumnName == "Destination TimeStamp" || col.Value.ColumnName == "Source TimeStamp" || col.Value.ColumnName == "TimeStamp")
                    && _antiSpamTimer.Enabled && noUpdateOccured)
                {
                    // The placeholder appears only while the debounce timer is running and the
                    // item has no update yet, so stale values are not shown during scrolling.
                    itemcolumn.Text = "Updating...";
                    itemcolumn.BackColor = System.Drawing.Color.LightGray;
                    itemcolumn.Name = col.Value.ItemID;
                }
                else
                {
                    // A null column value gives null subitem text.
                    itemcolumn.Text = col_value != null ? col_value.ToString() : null;
                    itemcolumn.Name = col.Value.ItemID;
                }
                iteminfo.SubItems.Add(itemcolumn);
            }
            // A bool Tag of false greys every cell of the row, overriding the light-gray disabled
            // and updating cells.
            if (bridgeiteminfo.Tag is bool && !Convert.ToBoolean(bridgeiteminfo.Tag))
            {
                foreach (ListViewItem.ListViewSubItem subitem in iteminfo.SubItems)
                {
                    subitem.BackColor = System.Drawing.Color.Gray;
                }
            }
            // When this is false, each subitem's own BackColor is shown; when it is true, the
            // row's style would hide the per-cell colours set above.
            iteminfo.UseItemStyleForSubItems = false;
            SetListviewIcons(bridgeiteminfo, item, iteminfo);
            return iteminfo;
        }

        /// <summary>
        /// Live bridge items are resolved through ServerManager, while the overload below resolves
        /// calculation items through ServerCreator.
        /// </summary>
        private ItemInformation GetItemInformation(UAItem bridgeiteminfo)
        {
            return ServerManager.GetItemInformation(bridgeiteminfo);
        }

        private ItemInformation GetItemInformation(EVirtualItem virtualitem)
        {
            return ServerCreator.GetItemInformation(virtualitem);
        }

        #endregion ListView Creation logic
    }
}
