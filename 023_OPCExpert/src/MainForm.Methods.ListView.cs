using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Debugging;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Action = System.Action;
using Nodes = CommonInterfaces.Interfaces.Nodes;

namespace OPCExpert
{
    /// <summary>
    /// The item lists of the main window (real-time, calculation and archive tabs), the alarm lists,
    /// and the removal of items and resources.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Item lists

        /// <summary>
        /// Adds items to a list (each item once); the virtual list grows by the items added and draws
        /// them through lv_RetrieveVirtualListViewItem.
        /// </summary>
        private void AddListViewItems(ListView listview, List<EItem> items)
        {
            if (listview == null || items == null) return;
            if (listview.InvokeRequired)
            {
                listview.Invoke(new Action(() => AddListViewItems(listview, items)));
                return;
            }
            if (!m_Listviews.TryGetValue(listview, out List<EItem> shown))
            {
                shown = new List<EItem>();
                m_Listviews[listview] = shown;
            }
            int added = 0;
            lock (shown)
            {
                foreach (EItem item in items)
                {
                    if (item == null || shown.Contains(item)) continue;
                    if (item.Tag == null) item.Tag = new Nodes();
                    if (item.Tag is Nodes nodes)
                    {
                        nodes.Inlistview = true;
                        nodes.ListViewIndex = shown.Count;
                    }
                    item.PropertyChanged -= ResourceFormUpdate;
                    item.PropertyChanged += ResourceFormUpdate;
                    shown.Add(item);
                    added++;
                }
            }
            if (added == 0) return;
            listview.VirtualListSize = shown.Count;
            listview.Invalidate();
            bNewItem = true;
            UpdateRowCount();
        }

        /// <summary>Brings the tab holding this list to the front (and shows the list panel).</summary>
        private void EnsureListViewVisible(ListView listview)
        {
            if (listview == null || RunningasService) return;
            if (listview.InvokeRequired)
            {
                listview.BeginInvoke(new Action(() => EnsureListViewVisible(listview)));
                return;
            }
            TabPage page = tabcrtl_ListviewTabs.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Tag == listview || t.Controls.Contains(listview));
            if (page != null && tabcrtl_ListviewTabs.SelectedTab != page)
                tabcrtl_ListviewTabs.SelectTab(page);
            if (listview.VirtualMode && listview.VirtualListSize > 0)
                listview.EnsureVisible(listview.VirtualListSize - 1);
            else if (!listview.VirtualMode && listview.Items.Count > 0)
                listview.EnsureVisible(listview.Items.Count - 1);
        }

        /// <summary>The list of the calculations of a server, on a tab of its own (made the first time).</summary>
        private ListView CreateCalculationListview(EServer server)
        {
            return GetOrCreateItemTab(server, ListViewTypes.Calculated, "Calculations: ");
        }

        /// <summary>The list of the items archived to a server, on a tab of its own (made the first time).</summary>
        private ListView CreateArchiveListview(EServer server)
        {
            return GetOrCreateItemTab(server, ListViewTypes.Archive, "Archive: ");
        }

        private ListView GetOrCreateItemTab(EServer server, ListViewTypes type, string prefix)
        {
            if (server == null) return lvRealTimeItems;
            if (tabcrtl_ListviewTabs.InvokeRequired)
                return (ListView)tabcrtl_ListviewTabs.Invoke(new Func<ListView>(() => GetOrCreateItemTab(server, type, prefix)));

            string key = type + ":" + server.GetIdentifier();
            TabPage page = tabcrtl_ListviewTabs.TabPages[key];
            if (page?.Tag is ListView existing) return existing;

            ListView listview = new ListView { Name = "lv" + type + tabcrtl_ListviewTabs.TabCount };
            AddListViewProperties(listview);
            page = new TabPage(prefix + server.UserFriendlyName) { Name = key, Tag = listview };
            page.Controls.Add(listview);
            m_Listviews[listview] = new List<EItem>();
            m_ListType[listview] = type;
            tabcrtl_ListviewTabs.TabPages.Add(page);
            return listview;
        }

        /// <summary>
        /// A tab listing the calculations of the server's calculation file (the Datapool's CSV cache),
        /// for the calculation editor; the list is kept with the other lists so that edits reach it.
        /// </summary>
        private TabPage GetTabFromDataPoolCSVFile(EVirtualServer server)
        {
            ListView listview = new ListView { Name = "lvServerCalculations" };
            AddListViewProperties(listview);
            TabPage page = new TabPage("Server Calculations") { Name = "ServerCalculations", Tag = listview };
            page.Controls.Add(listview);

            List<EItem> calculations = new List<EItem>();
            if (System.IO.File.Exists(DataPool.CSVCacheFile))
            {
                EComputer computer = new EComputer(m_localcomputer.Parent, m_localcomputer.BrowsePath);
                List<Resource> cached = DataPool.LoadCSVCacheItems(computer, m_entirenetwork) ?? new List<Resource>();
                calculations.AddRange(cached.OfType<EVirtualItem>());
            }
            m_Listviews[listview] = calculations;
            m_ListType[listview] = ListViewTypes.Calculated;
            listview.VirtualListSize = calculations.Count;
            return page;
        }

        /// <summary>Selects the row after the last selected one (the one before it at the end of the list).</summary>
        private void SelectNextItem(ListView listview, int lastselected)
        {
            if (listview == null || lastselected < 0) return;
            int count = listview.VirtualMode ? listview.VirtualListSize : listview.Items.Count;
            int selected = listview.SelectedIndices.Count;
            // The rows still there after the selected ones are removed.
            int next = lastselected + 1 < count ? lastselected + 1 - selected : lastselected - selected;
            listview.SelectedIndices.Clear();
            if (next >= 0 && next < count - selected)
            {
                listview.SelectedIndices.Add(next);
                if (listview.FocusedItem != null || listview.VirtualMode) listview.EnsureVisible(next);
            }
        }

        /// <summary>
        /// Items removed from a list stop updating: they are unsubscribed (a server with no other item
        /// shown keeps its connection) and leave the window's resources.
        /// </summary>
        private void DeleteItems(List<EItem> items, int remaining)
        {
            if (items == null || items.Count == 0) return;
            List<EItem> subscribed = items.Where(i => i.Subscription != null).ToList();
            try
            {
                if (subscribed.Count > 0) UnsubscribeItems(subscribed);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("The removed items could not be unsubscribed: " + ex.Message);
            }
            lock (m_ResourceList)
            {
                foreach (EItem item in items)
                {
                    item.PropertyChanged -= ResourceFormUpdate;
                    if (!(item.Tag is Nodes nodes) || (nodes.tnLeftTree?.TreeView == null && nodes.tnRightTree?.TreeView == null))
                        m_ResourceList.Remove(item);
                }
            }

            ResourceInfo info = new ResourceInfo(items[0].Server?.UserFriendlyName ?? "N/A", items[0].Server?.Computer?.UserFriendlyName ?? "N/A");
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = "Removed " + items.Count + " item(s) from the list; " + remaining + " item(s) remain.";
            SendMessageToListView(info);
            RunOnWindow(UpdateRowCount);
        }

        /// <summary>
        /// A resource leaves the window: its nodes are removed from both trees, the items of it shown in
        /// the lists are removed, and it leaves its parent's lists and the window's resources.
        /// </summary>
        private void DeleteResource(Resource resource)
        {
            if (resource == null) return;
            if (tvLeftTree.InvokeRequired)
            {
                tvLeftTree.Invoke(new Action(() => DeleteResource(resource)));
                return;
            }

            if (resource.Tag is Nodes nodes)
            {
                nodes.tnLeftTree?.Remove();
                nodes.tnRightTree?.Remove();
                nodes.tnLeftTree = nodes.tnRightTree = null;
            }

            foreach (KeyValuePair<ListView, List<EItem>> list in m_Listviews.ToList())
            {
                int removed = list.Value.RemoveAll(i => i == resource || i.Server == resource || (resource is EComputer c && i.Server?.Computer == c));
                if (removed > 0)
                {
                    list.Key.VirtualListSize = list.Value.Count;
                    list.Key.Invalidate();
                }
            }

            resource.PropertyChanged -= ResourceFormUpdate;
            lock (m_ResourceList)
            {
                m_ResourceList.Remove(resource);
                if (resource is EServer server)
                    m_ResourceList.RemoveAll(r => (r is EItem i && i.Server == server) || (r is EBranch b && b.Server == server));
            }
            if (resource is EServer eserver)
                eserver.Computer?.Servers.Remove(eserver);
            else if (resource is EComputer computer && computer.Parent is ENetwork network)
            {
                network.Computers.Remove(computer);
                RightClickNodeCheck(network);
            }
            UpdateRowCount();
        }

        /// <summary>
        /// F3 / Find: selects the next node below the selected one (in the focused tree) whose text
        /// holds the text searched for, expanding its parents.
        /// </summary>
        private void SearchForAnItem(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            TreeView tree = LastFocused == eFocused.RightTree ? (TreeView)tvRightTree : tvLeftTree;
            List<TreeNode> all = GetTreeNodesTopDown(tree.Nodes).ToList();
            int start = tree.SelectedNode == null ? 0 : all.IndexOf(tree.SelectedNode) + 1;
            TreeNode found = all.Skip(start).Concat(all.Take(start))
                .FirstOrDefault(n => n.Tag is Resource && n.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            if (found == null)
            {
                ResourceInfo info = new ResourceInfo("N/A", "N/A");
                info.Source = "OPC Expert";
                info.MessageLevel = ResourceInfo.Level.Information;
                info.ErrorCode = 0x87000000;
                info.Description = "\"" + text + "\" was not found in the browsed nodes.";
                SendMessageToListView(info);
                return;
            }
            tree.SelectedNode = found;
            found.EnsureVisible();
            tree.Focus();
        }

        /// <summary>
        /// The properties of the items were read (by the browse worker): their rows in the lists and
        /// their tree nodes show them.
        /// </summary>
        private void GetItemProperties(List<EItem> items)
        {
            if (items == null || items.Count == 0) return;
            NoteItemUpdates(items, "ItemProperties");
            foreach (EItem item in items)
            {
                if (item.Tag is Nodes nodes && nodes.tnLeftTree != null)
                {
                    SetGUI(item);
                    ApplyResourceUpdate(item, "NameRefresh");
                }
            }
        }

        /// <summary>Redraws the lists holding this resource's items (after its state changed while it waited).</summary>
        private void NewAddedItemCountUp(Resource resource, bool bwait)
        {
            // A new item that failed right away gets a moment for its server's retry before it is drawn as failed.
            if (bwait) Thread.Sleep(Math.Max(ExpertConfiguration.Options.ServerRespondRate, 500));
            if (resource.BState == Resource.BaseState.Waiting)
                resource.BState = Resource.BaseState.None;
            if (resource is EItem item) NoteItemUpdates(new[] { item }, "BaseState");
            RunOnWindow(() => SetGUI(resource));
        }

        /// <summary>
        /// A resource waits (browse, connect) or is being diagnosed: the wait icon shows until its
        /// state changes or the server's answer time has passed, then the state is set back.
        /// </summary>
        private void WaitingForStateToChange(Resource resource, bool bwaiting)
        {
            Resource.BaseState start = resource.BState;
            int timeout = Math.Max(ExpertConfiguration.Options.ServerRespondRate, 1000) * (bwaiting ? 5 : 10);
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (resource.BState == start && DateTime.Now < end)
                Thread.Sleep(100);
            if (resource.BState == start)
                resource.BState = Resource.BaseState.None;
            RunOnWindow(() => SetGUI(resource));
        }

        /// <summary>Closes the View menu after Right-Hand Tree was toggled.</summary>
        private void HideViewToolStripMenuItems()
        {
            TSMI_View.HideDropDown();
            TSMI_ServersToShow.HideDropDown();
        }

        #endregion

        #region Alarms and events

        /// <summary>
        /// A tab listing the alarms and conditions of a UA server (made the first time; its list's Tag
        /// takes the event item that is subscribed).
        /// </summary>
        private ListView CreateUAAlarmsAndConditionsTab(UAServer server)
        {
            if (tabcrtl_ListviewTabs.InvokeRequired)
                return (ListView)tabcrtl_ListviewTabs.Invoke(new Func<ListView>(() => CreateUAAlarmsAndConditionsTab(server)));

            TabPage page = tabcrtl_ListviewTabs.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Tag == server);
            if (page != null)
            {
                tabcrtl_ListviewTabs.SelectTab(page);
                return page.Controls.OfType<ListView>().First();
            }

            ListView listview = new ListView
            {
                Dock = DockStyle.Fill,
                FullRowSelect = true,
                HideSelection = false,
                View = View.Details,
                SmallImageList = imIcons,
                ContextMenuStrip = cms_ACrightclick,
                UseCompatibleStateImageBehavior = false,
            };
            foreach (string column in new[] { "Event Time", "Severity", "Source", "Condition", "Message", "Enabled", "Acknowledged", "Active", "Comment" })
                listview.Columns.Add(column, column == "Message" ? 260 : 110);

            page = new TabPage("Alarms & Conditions: " + server.UserFriendlyName) { Tag = server };
            page.Controls.Add(listview);
            tabcrtl_ListviewTabs.TabPages.Add(page);
            tabcrtl_ListviewTabs.SelectTab(page);
            return listview;
        }

        /// <summary>
        /// An alarm or condition of a UA server changed: its row in the server's alarm tab is added or
        /// brought up to date (one row a condition), and an alarm sound plays when set in the options.
        /// </summary>
        private void AddAlarmConditionUpdate(EItem item)
        {
            if (!(item?.Properties.Value is Opc.Ua.ConditionState condition) || !(item.Server is UAServer server)) return;
            if (tabcrtl_ListviewTabs.InvokeRequired)
            {
                RunOnWindow(() => AddAlarmConditionUpdate(item));
                return;
            }

            ListView listview = CreateUAAlarmsAndConditionsTab(server);
            Opc.Ua.NodeId key = condition.NodeId ?? Opc.Ua.NodeId.Null;
            ListViewItem row = listview.Items.Cast<ListViewItem>().FirstOrDefault(r => r.Tag is Opc.Ua.ConditionState c && Equals(c.NodeId, key));
            string[] cells =
            {
                condition.Time?.Value.ToLocalTime().ToString() ?? DateTime.Now.ToString(),
                condition.Severity?.Value.ToString() ?? "",
                condition.SourceName?.Value ?? "",
                condition.ConditionName?.Value ?? "",
                condition.Message?.Value?.Text ?? "",
                condition.EnabledState?.Id?.Value.ToString() ?? "",
                (condition as Opc.Ua.AcknowledgeableConditionState)?.AckedState?.Id?.Value.ToString() ?? "",
                (condition as Opc.Ua.AlarmConditionState)?.ActiveState?.Id?.Value.ToString() ?? "",
                condition.Comment?.Value?.Text ?? "",
            };
            if (row == null)
            {
                row = new ListViewItem(cells) { Tag = condition };
                listview.Items.Insert(0, row);
            }
            else
            {
                for (int i = 0; i < cells.Length; i++) row.SubItems[i].Text = cells[i];
                row.Tag = condition;
            }
            row.ImageIndex = condition.Severity?.Value >= 500 ? (int)CommonInterfaces.Interfaces.eIconNames.Warning : (int)CommonInterfaces.Interfaces.eIconNames.Info;
            lock (_CurrentAlarms)
                _CurrentAlarms[key] = condition;

            if (ExpertConfiguration.Options.ACAlarm && !bACAlarmFiring)
            {
                try
                {
                    bACAlarmFiring = true;
                    if (player == null && System.IO.File.Exists(ExpertConfiguration.Options.ACAlarmLocation))
                        player = new System.Media.SoundPlayer(ExpertConfiguration.Options.ACAlarmLocation);
                    player?.Play();
                }
                catch (Exception ex)
                {
                    LogTrace.WriteWarning("The alarm sound could not be played: " + ex.Message);
                }
                finally
                {
                    bACAlarmFiring = false;
                }
            }
        }

        /// <summary>
        /// The events of an OPC A&amp;E source arrived: each event (EventNotification) becomes a row of
        /// the Alarms &amp; Events list, newest first.
        /// </summary>
        private void AddItemProperties(AESource source)
        {
            if (source == null) return;
            if (lvAEItems.InvokeRequired)
            {
                RunOnWindow(() => AddItemProperties(source));
                return;
            }
            var events = new List<Opc.Ae.EventNotification>();
            lock (source.PropertyUpdates)
            {
                while (source.PropertyUpdates.Count > 0)
                {
                    object value = source.PropertyUpdates.Dequeue()?.Value;
                    if (value is Opc.Ae.EventNotification single) events.Add(single);
                    else if (value is Array array) events.AddRange(array.OfType<Opc.Ae.EventNotification>());
                }
            }
            if (events.Count == 0 && source.Properties.Value is Array current)
                events.AddRange(current.OfType<Opc.Ae.EventNotification>());

            lvAEItems.BeginUpdate();
            foreach (Opc.Ae.EventNotification notification in events)
            {
                ListViewItem row = new ListViewItem(new[]
                {
                    notification.Time.ToLocalTime().ToString(),
                    notification.Severity.ToString(),
                    notification.SourceID ?? "",
                    notification.ConditionName ?? "",
                    notification.Message ?? "",
                    notification.AckRequired.ToString(),
                    notification.EventType.ToString(),
                    notification.EventCategory.ToString(),
                    notification.SubConditionName ?? "",
                    notification.NewState.ToString(),
                    notification.Quality.ToString(),
                    notification.ActorID ?? "",
                    notification.ActiveTime.ToLocalTime().ToString(),
                    notification.ChangeMask.ToString(),
                    notification.ClientHandle?.ToString() ?? "",
                    notification.Cookie.ToString(),
                    string.Join(", ", notification.Attributes.Cast<object>()),
                }) { Tag = notification };
                lvAEItems.Items.Insert(0, row);
            }
            lvAEItems.EndUpdate();
        }

        #endregion
    }
}
