/*
 * Shows one grid row per manager/creator pair and lets the user edit each server's Enabled,
 * Service and DA check boxes, staging every edit into InstallServers or UninstallServers. OK,
 * Apply and a configure button click raise PropertyChanged with a SetupPropertyChangedEventArgs
 * that carries the staged lists and the dialog itself as the progress reporter. The subscriber
 * does the work and reports back through StartProgressBar, UpdateProgressBar, SetTextLabel and
 * StopProgressBar. StopProgressBar then empties the staged lists. Load and every apply snapshot
 * the grid into m_state, and Cancel restores the service and DA flags from that snapshot. The
 * Loading flag keeps CellValueChanged silent while rows are being built.
 */
using Expert_Server_Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ExpertModals
{
    public partial class ServersSetupDialog : Form, CommonInterfaces.IUpdateProgressBar
    {
        #region Constructors, Destructor, and Overridden Members
        /// <summary>
        /// The optional progress window is used only while the first grid load runs, and it is
        /// closed in the Load handler.
        /// </summary>
        public ServersSetupDialog(
            Dictionary<UAServerManager,
            UAServerCreator> servers,
            CommonInterfaces.Modals.CustomProgressBar progress = null)
        {
            InitializeComponent();
            // The caller's dictionary instance is kept, so edits to creators and entries added by
            // the configuration dialogs are visible to the caller.
            Servers = servers;
            Progress = progress;
        }

        /// <summary>
        /// Hides the progress view, fills the grid, closes the external progress window and then
        /// snapshots the grid. Any exception is logged and the dialog still opens.
        /// </summary>
        private void ServerOptions_Load(object sender, EventArgs e)
        {
            try
            {
                this.label1.Text = string.Empty;
                this.label1.Visible = false;
                this.progressBar1.Visible = false;
                // The bar and label sit on top of the grid's area (y 12 and 38 against the grid's
                // y 8), so they are sent back until an update shows them.
                this.progressBar1.SendToBack();
                this.label1.SendToBack();

                this.LoadDataGridView(this.Servers);

                this.CenterToParent();

                // Closed only after the grid loads, because LoadDataGridView reports each server's
                // name through it; the reloads after Apply report through none (a closed window's
                // SetLabel throws under Mono).
                this.Progress?.Close();
                // Cleared so that later LoadDataGridView calls skip the Progress?.SetLabel step.
                this.Progress = null;

                this.DoubleBuffered = true;
                this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

                // record the initial state.
                this.SaveState();
            }
            catch (Exception error)
            {
                Debugging.LogTrace.WriteError(error);
            }
        }

        #endregion
        #region Event Handling

        private void btn_OK_Click_1(object sender, EventArgs e)
        {
            // Pending edits are applied with close: true, which passes the closing decision to the
            // subscriber through CloseDialog. Only when nothing is pending does the dialog close
            // here with OK.
            if (this.UpdateRequired())
            {
                this.UpdateAllServers(this.Servers, close: true);
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // not currently used.
        }


        /// <summary>
        /// Puts each creator's RunAsService and ComServerInstall back to the values recorded by the
        /// last SaveState. This is done only for managers still present in Servers, and the grid
        /// and staged lists are left untouched.
        /// </summary>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            // restore the recorded state.
            foreach (KeyValuePair<UAServerManager, ServerStateContainer> kvp in this.m_state)
            {
                if (this.Servers.TryGetValue(kvp.Key, out UAServerCreator store))
                {
                    store.RunAsService = kvp.Value.RunAsService;
                    store.ComServerInstall = kvp.Value.RunDaMimic;
                }
            }

            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btn_apply_Click(object sender, EventArgs e)
        {
            // not currently used.
        }

        private void btn_apply_Click_1(object sender, EventArgs e)
        {
            // Same path as OK except the dialog stays open. With nothing staged and no
            // ConfigurationChanged flag set, the click does nothing.
            if (this.UpdateRequired())
            {
                this.UpdateAllServers(this.Servers);
            }
        }

        /// <summary>
        /// Handles both kinds of clickable cell. Header clicks (index -1), rows without a Tag and
        /// read-only cells are ignored. A read-only cell is how the Configuration button is
        /// disabled for servers that are not running or not enabled.
        /// </summary>
        private async void servers_grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                DataGridView grid = (DataGridView)sender;

                if (e.RowIndex == -1 || e.ColumnIndex == -1)
                    return;

                if (grid.Rows[e.RowIndex].Tag is null)
                    return;

                // ignore if the cell is ReadOnly.
                if (grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly)
                {
                    return;
                }

                DataGridViewCell cell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];

                if (cell is DataGridViewButtonCell button)
                {
                    if (grid.Rows[e.RowIndex].Tag is KeyValuePair<UAServerManager, UAServerCreator> kvp)
                    {
                        // With edits pending, they are applied first and the row's pair is passed
                        // along, so the subscriber can open the configurator afterwards through
                        // OpenModularDialog.
                        if (this.UpdateRequired())
                        {
                            await UpdateAllServers(this.Servers, modular_manager: kvp.Key, modular_creator: kvp.Value);
                            return;
                        }

                        ModularServerConfigurator configuration = CreateModularServerConfigurator(kvp.Value);

                        if (configuration.ShowDialog() == DialogResult.OK)
                        {
                            // force a apply but do not close dialog.
                            if (configuration.CredentialsChanged)
                            {
                                // Setting the flag makes UpdateRequired true, so the next OK or
                                // Apply pushes the new credentials.
                                kvp.Value.ConfigurationChanged = true;
                            }

                            if (configuration.GenericOptionsChanged || configuration.RequireRestart)
                            {
                                // The pair is added only when missing, because Dictionary.Add
                                // throws on a duplicate key.
                                if (!this.Servers.ContainsKey(kvp.Key))
                                {
                                    this.Servers.Add(kvp.Key, kvp.Value);
                                }
                            }
                        }
                    }
                    return;
                }

                // toggle the values.
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
            catch (Exception error)
            {
                Debugging.LogTrace.WriteError(error);
            }
        }

        /// <summary>
        /// Turns check box edits into creator flags and staged install/uninstall entries. The
        /// column constants follow the designer's column order. Setting a cell's Value here raises
        /// this handler again for that cell. For example, unchecking Enabled clears Service, and
        /// the nested call for Service stages an install with RunAsService false. The outer call
        /// then moves the server to UninstallServers, which is where it ends up.
        /// </summary>
        private void servers_grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // ignore message during loading phase.
                if (this.Loading)
                {
                    return;
                }

                // check for a valid row.
                if (e.RowIndex == -1)
                {
                    return;
                }

                // check if row tag is not null.
                if (this.servers_grid.Rows[e.RowIndex].Tag == null)
                {
                    return;
                }

                // Rows are tagged only with manager/creator pairs in LoadDataGridView, so the cast
                // holds for any row that has a Tag.
                KeyValuePair<UAServerManager, UAServerCreator> kvp = (KeyValuePair<UAServerManager, UAServerCreator>)this.servers_grid.Rows[e.RowIndex].Tag;
                DataGridViewRow row = this.servers_grid.Rows[e.RowIndex];
                bool install = false;
                bool uninstall = false;
                const int COLUMN_CHECKED = 1;
                const int COLUMN_SERVICE = 2;
                const int COLUMN_DA = 3;
                const int COLUMN_CONFIG = 4;

                // is it enabled check box
                if (e.ColumnIndex == COLUMN_CHECKED)
                {
                    bool enabled = (bool)row.Cells[e.ColumnIndex].Value;

                    if (enabled)
                    {
                        install = true;
                    }
                    else
                    {
                        uninstall = true;

                        if ((bool)row.Cells[COLUMN_SERVICE].Value)
                        {
                            row.Cells[COLUMN_SERVICE].Value = false;
                        }

                        if ((bool)row.Cells[COLUMN_DA].Value)
                        {
                            row.Cells[COLUMN_DA].Value = false;
                        }
                    }

                    // The Configuration button works only while the row is enabled.
                    row.Cells[COLUMN_CONFIG].ReadOnly = !enabled;
                }

                // is it service check box
                else if (e.ColumnIndex == COLUMN_SERVICE)
                {
                    if ((bool)row.Cells[e.ColumnIndex].Value)
                    {
                        // Checking Service also checks Enabled, and the nested call for that cell
                        // stages an install and unlocks the button.
                        if (!(bool)row.Cells[COLUMN_CHECKED].Value)
                        {
                            row.Cells[COLUMN_CHECKED].Value = true;
                        }

                        // these servers require the main UA server to run as a service too.
                        if (kvp.Value.ServiceName == "OPC Expert Rest API UA Server" || kvp.Value.ServiceName == "OPC Expert Modbus Slave UA Server")
                        {
                            // For the two listed service names, the first other row whose creator
                            // has the main server's service name is checked as enabled and as a
                            // service. Its creator's flags are written directly, because changing
                            // those cells runs this handler for that other row too.
                            for (int ii = 0; ii < this.servers_grid.Rows.Count; ii++)
                            {
                                if (ii == e.RowIndex)
                                {
                                    continue;
                                }

                                DataGridViewRow x = this.servers_grid.Rows[ii];

                                if (x.Tag is KeyValuePair<UAServerManager, UAServerCreator> y)
                                {
                                    if (y.Value.ServiceName == "OPC Expert UA Server")
                                    {
                                        x.Cells[COLUMN_CHECKED].Value = true;
                                        x.Cells[COLUMN_SERVICE].Value = true;

                                        y.Value.RunAsService = (bool)x.Cells[COLUMN_SERVICE].Value;
                                        y.Value.AutoStart = true;
                                        y.Value.ConfigurationChanged = true;
                                        y.Value.ComServerInstall = (bool)x.Cells[COLUMN_DA].Value;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Both checking and unchecking Service stage an install, with RunAsService
                    // taken from the cell below.
                    install = true;
                }
                else if (e.ColumnIndex == COLUMN_DA)
                {
                    if ((bool)row.Cells[e.ColumnIndex].Value)
                    {
                        if (!(bool)row.Cells[COLUMN_CHECKED].Value)
                        {
                            row.Cells[COLUMN_CHECKED].Value = true;
                        }

                        // the broker must run as a service.
                        if (kvp.Value.ServiceName == "OPC Expert MQTT UA Broker")
                        {
                            // For the named broker, checking DA also forces the Service column on.
                            if (!(bool)row.Cells[COLUMN_SERVICE].Value)
                            {
                                row.Cells[COLUMN_SERVICE].Value = true;
                            }
                        }
                    }
                    install = true;
                }

                // The creator's flags are copied from the row's current cells, so a nested call
                // made earlier has already seen the same final values. The removals keep a manager
                // in at most one of the two staged lists.
                if (install)
                {
                    kvp.Value.RunAsService = (bool)row.Cells[COLUMN_SERVICE].Value;
                    kvp.Value.AutoStart = true;
                    kvp.Value.ConfigurationChanged = true;
                    kvp.Value.ComServerInstall = (bool)row.Cells[COLUMN_DA].Value;

                    // stage the server for install/update.
                    if (!this.InstallServers.ContainsKey(kvp.Key))
                    {
                        this.InstallServers.Add(kvp.Key, kvp.Value);
                    }

                    // remove from staged to uninstall/remove list.
                    if (this.UninstallServers.ContainsKey(kvp.Key))
                    {
                        this.UninstallServers.Remove(kvp.Key);
                    }
                }
                else if (uninstall)
                {
                    // add to uninstall list.
                    if (!this.UninstallServers.ContainsKey(kvp.Key))
                    {
                        this.UninstallServers.Add(kvp.Key, kvp.Value);
                    }

                    // remove from staged to install/update list.
                    if (this.InstallServers.ContainsKey(kvp.Key))
                    {
                        this.InstallServers.Remove(kvp.Key);
                    }
                }

            }
            catch (Exception error)
            {
                Debugging.LogTrace.WriteError(error);
            }
        }

        private void ServersSetupDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                Options options = this.Owner as Options;

                if (options != null)
                {
                }
            }
            catch (Exception error)
            {
                Debugging.LogTrace.WriteError(error);
            }
        }

        #endregion
        #region Protected Methods


        /// <summary>
        /// May be called from any thread. Invoke blocks until the UI thread has switched to the
        /// progress view. Refresh, Update and DoEvents paint it before the caller continues.
        /// </summary>
        public void StartProgressBar(int max)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => { this.StartProgressBar(max); }));
            }
            else
            {
                ShowProgressBar(max);
                this.Refresh();
                this.Update();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Restores the grid view and resets the state that UpdateRequired checks. Fresh
        /// dictionaries are assigned instead of clearing, so event args that hold the old lists
        /// keep their contents.
        /// </summary>
        public void StopProgressBar()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => { this.StopProgressBar(); }));
            }
            else
            {
                HideProgressBar();

                // clear the servers list.
                this.InstallServers = new Dictionary<UAServerManager, UAServerCreator>();
                this.UninstallServers = new Dictionary<UAServerManager, UAServerCreator>();

                foreach (KeyValuePair<UAServerManager, UAServerCreator> kvp in this.Servers)
                {
                    kvp.Value.ConfigurationChanged = false;
                }
            }
        }

        /// <summary>
        /// Moves the bar one step and never goes past Maximum: with Maximum 5 and Value 5 it stays
        /// at 5. It then blocks the UI thread for 200 ms and writes the step text.
        /// </summary>
        public void UpdateProgressBar(string text = null)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => { this.UpdateProgressBar(text); }));
            }
            else
            {
                // increase progress status.
                if (this.progressBar1.Maximum >= this.progressBar1.Value + 1)
                {
                    this.progressBar1.Value += 1;
                }
                else
                {
                    this.progressBar1.Value = this.progressBar1.Maximum;
                }

                // allow updates and a small delay to make them seem more prominent.
                this.Delay(async: false);
                this.Update();
                this.Refresh();
                Application.DoEvents();

                // update the progress bar text to reflect the status.
                this.SetTextLabel(text);

            }
        }

        public void SetTextLabel(string text)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => { this.SetTextLabel(text); }));
            }
            else
            {
                // For example, text "Installing", Value 3 and Maximum 7 give "Installing (3 of 7)
                // ...". A null text leaves only " (3 of 7) ...".
                this.label1.Text = string.Format("{0} ({1} of {2}) ...", text, this.progressBar1.Value, this.progressBar1.Maximum);
                this.label1.Update();
                this.label1.Refresh();
            }
        }

        public void UpdateProgressMax(int max)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => { this.UpdateProgressMax(max); }));
            }
            else
            {
                // Lets the subscriber resize the run once the real number of steps is known.
                this.progressBar1.Maximum = max;
            }
        }

        /// <summary>
        /// With invoke false, the value is read on the calling thread with no marshalling.
        /// </summary>
        public int GetProgressMax(bool invoke = true)
        {
            if (invoke && this.InvokeRequired)
            {
                return (int)this.Invoke((Func<int>)(() => this.GetProgressMax(invoke)));
            }

            return this.progressBar1.Maximum;
        }

        /// <summary>
        /// Shrinks the form to 109 pixels high so only the bar and label show. It hides and
        /// disables the grid and all three buttons, so nothing can be edited or closed during an
        /// update, and restarts the bar at 0.
        /// </summary>
        private void ShowProgressBar(int max)
        {
            this.Size = new Size(this.Width, 109);

            this.servers_grid.Enabled = false;
            this.servers_grid.Visible = false;

            this.btn_apply.Enabled = false;
            this.btn_OK.Enabled = false;
            this.btn_cancel.Enabled = false;

            this.btn_apply.Visible = false;
            this.btn_OK.Visible = false;
            this.btn_cancel.Visible = false;

            this.label1.Enabled = true;
            this.label1.Visible = true;

            this.progressBar1.Enabled = true;
            this.progressBar1.Visible = true;
            this.progressBar1.Style = ProgressBarStyle.Blocks;
            this.progressBar1.Maximum = max;
            this.progressBar1.Value = 0;

            this.servers_grid.SendToBack();
            this.progressBar1.BringToFront();
        }


        /// <summary>
        /// Fills the bar and holds it for 200 ms, then brings back the 567 by 319 form with the
        /// grid and buttons enabled.
        /// </summary>
        private void HideProgressBar()
        {
            this.Size = new Size(567, 319);

            this.progressBar1.Value = this.progressBar1.Maximum;
            this.Delay(async: false);

            this.label1.Enabled = false;
            this.label1.Visible = false;

            this.progressBar1.Enabled = false;
            this.progressBar1.Visible = false;

            this.servers_grid.Visible = true;
            this.servers_grid.Enabled = true;

            this.btn_OK.Enabled = true;
            this.btn_apply.Enabled = true;
            this.btn_cancel.Enabled = true;

            this.btn_apply.Visible = true;
            this.btn_OK.Visible = true;
            this.btn_cancel.Visible = true;

            this.progressBar1.SendToBack();
            this.servers_grid.BringToFront();

            this.Update();
            this.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Records the Enabled, Service and DA cells of each tagged row by manager, overwriting
        /// earlier entries. The casts need bool cell values, which LoadDataGridView always
        /// supplies.
        /// </summary>
        public void SaveState()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => { this.SaveState(); }));
                return;
            }

            foreach (DataGridViewRow row in this.servers_grid.Rows)
            {
                if (row.Tag is KeyValuePair<UAServerManager, UAServerCreator> kvp)
                {
                    this.m_state[kvp.Key] = new ServerStateContainer((bool)row.Cells[1].Value, (bool)row.Cells[2].Value, (bool)row.Cells[3].Value);
                }
            }
        }

        /// <summary>
        /// Only async: false makes the caller wait, by sleeping the current thread for 200 ms. With
        /// true, control returns to the caller at the await, and the delay runs on its own.
        /// </summary>
        private async void Delay(bool async)
        {
            if (async)
            {
                await Task.Delay(200);
            }
            else
            {
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// True when any server has ConfigurationChanged set or either staged list has entries.
        /// Null lists count as empty.
        /// </summary>
        private bool UpdateRequired()
        {
            if (this.Servers != null)
            {
                if (this.Servers.Any(i => i.Value.ConfigurationChanged))
                {
                    return true;
                }
            }

            if ((this.UninstallServers == null || this.UninstallServers.Count == 0) &&
                (this.InstallServers == null || this.InstallServers.Count == 0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Centers the headers and shares the grid height among Servers.Count + 1 slots, one of
        /// them for the header row. Spare pixels go one each to the first rows. For example, 231
        /// pixels and 4 servers give 5 slots of 46 with 1 left over, so the first row gets 47.
        /// </summary>
        private void FormatGridView()
        {
            foreach (DataGridViewColumn column in this.servers_grid.Columns)
            {
                column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }

            var count = this.Servers.Count + 1;
            var height = this.servers_grid.Height / count;
            var rem = this.servers_grid.Height % count;

            foreach (DataGridViewRow row in this.servers_grid.Rows)
            {
                row.Height = height;
                if (rem > 0)
                {
                    row.Height += 1;
                    rem--;
                }
            }
        }

        private void SortGridView()
        {
            try
            {
                // A failure, such as a row with an unexpected Tag, is logged and leaves the rows
                // in insertion order.
                this.servers_grid.Sort(new RowComparer());
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError(e);
            }
        }

        public void SetLocation(Form form)
        {
            // Puts this dialog's top-left corner at the center of the given form.
            this.SetLocation(form.Location.X + (form.Width / 2), form.Location.Y + (form.Height / 2));
        }

        public void SetLocation(int x, int y)
        {
            this.SetLocation(new Point(x, y));
        }

        public void SetLocation(Point point)
        {
            this.Location = point;
        }
        #endregion

        #region Protected Members
        /// <summary>
        /// Rebuilds every row from the given servers, or from Servers when null. Loading stays true
        /// throughout, so adding rows stages nothing. Returns false after logging if any step
        /// throws, with the flag and grid reset either way.
        /// </summary>
        public bool LoadDataGridView(Dictionary<UAServerManager, UAServerCreator> servers = null)
        {
            try
            {
                // prevent event handling during loading.
                this.Loading = true;

                if (servers == null)
                {
                    servers = this.Servers;
                }

                // delete all rows.
                this.servers_grid.Rows.Clear();
                this.servers_grid.Enabled = false;

                // Fetched once for the whole loop rather than for each server. Where there is no
                // service manager to ask (Mono), no service is installed, as GetServiceReference finds.
                ServiceController[] services;
                try { services = ServiceController.GetServices(); }
                catch (NotImplementedException) { services = new ServiceController[0]; }

                foreach (var kvp in servers)
                {
                    Progress?.SetLabel("Loading " + kvp.Value.ServiceName + "...");


                    // Each creator is reinitialized and its change flag cleared, so a freshly
                    // loaded row never counts as a pending update.
                    kvp.Value.Initialize();
                    kvp.Value.ConfigurationChanged = false;

                    string desc = CommonInterfaces.Utilities.GetServiceUserFriendlyName(kvp.Value.ServiceName);
                    // Enabled shows whether the server is actually running: as a service when
                    // configured that way, otherwise as a plain process.
                    bool running = kvp.Value.RunAsService ? kvp.Key.RunningAsService : kvp.Key.Running;
                    // Service is checked when configured, when running as a service, or when any
                    // installed service has this name.
                    bool service = kvp.Value.RunAsService || kvp.Key.RunningAsService || services.Any(i => i.ServiceName == kvp.Value.ServiceName);
                    bool mimic = kvp.Value.ComServerInstall ? kvp.Value.ComServerInstall : kvp.Value.ComServerInstalled();

                    // When no DA server is found, the service named by ComServerInfo.Description
                    // is looked up among the installed services, if that description is set.
                    if (!mimic && kvp.Value.ComServerInfo.Set)
                    {
                        // check if installed OEM specific COM server
                        if (!string.IsNullOrEmpty(kvp.Value.ComServerInfo.Description))
                        {
                            mimic = services.Any(i => i.ServiceName == kvp.Value.ComServerInfo.Description);
                        }
                    }

                    // Values are in column order: description, enabled, service, DA. The button
                    // column takes its fixed text.
                    object[] row = { desc, running, service, mimic };
                    int index = this.servers_grid.Rows.Add(row);
                    DataGridViewRow newRow = this.servers_grid.Rows[index];
                    // The Configuration button is read-only unless the server is running.
                    newRow.Cells[4].ReadOnly = !running; // enable/disable config column
                    // The Tag links the row to its pair for the grid handlers, SaveState and
                    // RowComparer.
                    newRow.Tag = kvp;
                }

                // Rows are sorted first, and then every row is given its height.
                this.SortGridView();
                this.FormatGridView();
            }
            catch (Exception error)
            {
                Debugging.LogTrace.WriteError(error);
                this.Loading = false;
                this.servers_grid.Enabled = true;
                return false;
            }


            this.Loading = false;
            this.servers_grid.Enabled = true;
            return true;
        }

        /// <summary>
        /// Each creator gets its own try, so one failing Initialize is logged and the rest still
        /// run.
        /// </summary>
        private void InitializeUAServerCreators(Dictionary<UAServerManager, UAServerCreator> servers)
        {
            try
            {
                // initialize all the instances.
                foreach (var kvp in servers)
                {
                    try
                    {
                        kvp.Value.Initialize();
                    }
                    catch (Exception error)
                    {
                        Debugging.LogTrace.WriteError(error);
                    }
                }
            }
            catch (Exception error)
            {
                Debugging.LogTrace.WriteError(error);
            }
        }

        /// <summary>
        /// One try surrounds the loop, so an exception in one SaveSettings skips the configurators
        /// after it.
        /// </summary>
        private void SaveModularServerConfigurations()
        {
            try
            {
                // save any outstanding settings.
                foreach (KeyValuePair<UAServerManager, ModularServerConfigurator> kvp in this.ModularServerConfigurators)
                {
                    kvp.Value.SaveSettings();
                }
            }
            catch (Exception error)
            {
                Debugging.LogTrace.WriteError(error);
            }
        }

        /// <summary>
        /// Builds the same event args as UpdateAllServersInner but raises PropertyChanged on a
        /// thread-pool thread. Called off the UI thread, it re-enters through Invoke with an async
        /// lambda, so Invoke returns at that lambda's first await.
        /// </summary>
        private async Task UpdateAllServersInnerAsync(Dictionary<UAServerManager, UAServerCreator> servers, bool close, bool async_refresh)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(async () => { await UpdateAllServersInnerAsync(servers, close, async_refresh); }));
                return;
            }

            await Task.Run(() => {

                SetupPropertyChangedEventArgs arg = new SetupPropertyChangedEventArgs("UpdateServers", servers)
                {
                    // install/uninstall servers.
                    InstallServers = this.InstallServers,
                    UninstallServers = this.UninstallServers,
                    UpdateProgressBar = this,
                    CloseDialog = close,
                    AsyncRefresh = async_refresh,
                };

                PropertyChanged(this, arg);
            });
        }

        /// <summary>
        /// Raises PropertyChanged on the UI thread. When reached from the Task.Run in
        /// UpdateAllServers, the Invoke keeps the pool thread waiting until the subscriber returns.
        /// </summary>
        private void UpdateAllServersInner(Dictionary<UAServerManager, UAServerCreator> servers, bool close, bool async_refresh, UAServerManager modular_manager = null, UAServerCreator modular_creator = null)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => { UpdateAllServersInner(servers, close, async_refresh, modular_manager, modular_creator); }));
                return;
            }

            SetupPropertyChangedEventArgs arg = new SetupPropertyChangedEventArgs("UpdateServers", servers)
            {
                // install/uninstall servers.
                InstallServers = this.InstallServers,
                UninstallServers = this.UninstallServers,
                UpdateProgressBar = this,
                CloseDialog = close,
                AsyncRefresh = async_refresh,
            };

            // Only when both halves of the pair are given does the subscriber get a callback to
            // open that server's configurator after applying.
            if (modular_creator != null && modular_manager != null)
            {
                arg.OpenModularDialog = this.ShowModularServerConfigurator;
                arg.ModularServerConfigurator = new KeyValuePair<UAServerManager, UAServerCreator>(modular_manager, modular_creator);
            }

            PropertyChanged(this, arg);
        }

        /// <summary>
        /// Does nothing without a subscriber or servers. Otherwise it saves configurator settings,
        /// sizes the progress run and starts the update. For example, 1 staged install, 0
        /// uninstalls and 2 changed servers give 1+1+0+2+2+4+1 = 11 steps.
        /// </summary>
        private async Task UpdateAllServers(Dictionary<UAServerManager, UAServerCreator> servers, bool close = false, bool async_refresh = true, bool threaded = true, UAServerManager modular_manager = null, UAServerCreator modular_creator = null)
        {
            if (PropertyChanged == null || servers == null)
            {
                return;
            }

            this.SaveModularServerConfigurations();

            int changes = servers.Where(i => i.Value.ConfigurationChanged).Count();
            int count = 1; // for the labels.
            count += this.InstallServers.Count;
            count += this.UninstallServers.Count;
            count += changes;
            count += changes;
            count += (this.InstallServers.Count > 0) ? changes * 2 : 0;
            count += (changes > 0) ? 1 : 0;

            StartProgressBar(count);

            // This first step already moves the bar to 1.
            UpdateProgressBar("Applying server & services changes");
            this.Update();
            this.Refresh();
            Delay(async: false);

            if (threaded)
            {
                // The task is not awaited, so the caller gets control back once the work is
                // queued. On failure the progress view is closed. In every case the grid is
                // snapshotted again, so Cancel then restores to the applied state.
                Task.Run(() => {
                    try
                    {
                        UpdateAllServersInner(servers, close, async_refresh, modular_manager, modular_creator);
                    }
                    catch (Exception error)
                    {
                        Debugging.LogTrace.WriteError(error);
                        StopProgressBar();
                    }
                    finally
                    {
                        this.SaveState();
                    }
                });
            }
            else
            {
                await UpdateAllServersInnerAsync(servers, close, async_refresh);
                this.SaveState();
            }
        }

        /// <summary>
        /// Single-server form of UpdateAllServers with a smaller step count: twice the changed
        /// count, plus staged installs and uninstalls, plus one. It raises the event on the calling
        /// thread. Loading stays set, so CellValueChanged ignores edits until LoadDataGridView
        /// resets the flag.
        /// </summary>
        private void UpdateServer(KeyValuePair<UAServerManager, UAServerCreator> server)
        {
            this.Loading = true;
            bool close = false;
            bool async_refresh = true;

            Dictionary<UAServerManager, UAServerCreator> servers = new Dictionary<UAServerManager, UAServerCreator>
            {
                { server.Key, server.Value }
            };

            if (PropertyChanged == null || servers == null)
            {
                return;
            }

            this.SaveModularServerConfigurations();

            int changes = servers.Where(i => i.Value.ConfigurationChanged).Count();

            int count = changes;
            count += changes;
            count += this.InstallServers.Count;
            count += this.UninstallServers.Count;
            count++; // active state.

            StartProgressBar(count);

            UpdateProgressBar("Applying Server & Services changes");
            this.Update();
            this.Refresh();
            Application.DoEvents();

            this.UpdateAllServersInner(servers, close, async_refresh);
        }


        /// <summary>
        /// The creator is reinitialized and a new configurator is built on each call, centered on
        /// its parent and kept on top.
        /// </summary>
        private ModularServerConfigurator CreateModularServerConfigurator(UAServerCreator creator)
        {
            creator.Initialize();

            return new ModularServerConfigurator(creator)
            {
                StartPosition = FormStartPosition.CenterParent,
                TopMost = true
            };
        }

        /// <summary>
        /// Passed to the subscriber as OpenModularDialog, so it may be called from any thread and
        /// marshals to the UI thread first. The OK outcome is handled as in the grid's button
        /// click.
        /// </summary>
        public void ShowModularServerConfigurator(KeyValuePair<UAServerManager, UAServerCreator> kvp)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => { ShowModularServerConfigurator(kvp); }));
            }
            else
            {
                try
                {
                    var configuration = CreateModularServerConfigurator(kvp.Value);

                    if (configuration.ShowDialog() == DialogResult.OK)
                    {
                        // force a apply but do not close dialog.
                        if (configuration.CredentialsChanged)
                        {
                            kvp.Value.ConfigurationChanged = true;
                        }

                        if (configuration.GenericOptionsChanged || configuration.RequireRestart)
                        {
                            if (!this.Servers.ContainsKey(kvp.Key))
                            {
                                this.Servers.Add(kvp.Key, kvp.Value);
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    Debugging.LogTrace.WriteError(error);
                }
            }
        }
        #endregion
        #region Event Handling
        /// <summary>
        /// Keyed by manager; every configurator listed here has SaveSettings called before each
        /// update.
        /// </summary>
        private Dictionary<UAServerManager, ModularServerConfigurator> ModularServerConfigurators { get; set; } = new Dictionary<UAServerManager, ModularServerConfigurator>();

        /// <summary>
        /// A collection of servers to configuration.
        /// </summary>
        public Dictionary<UAServerManager, UAServerCreator> Servers { get; private set; } = new Dictionary<UAServerManager, UAServerCreator>();
        public Dictionary<UAServerManager, UAServerCreator> ServersCopy { get; private set; } = new Dictionary<UAServerManager, UAServerCreator>();
        /// <summary>
        /// Staged servers to install or update. The same instances are handed to the subscriber,
        /// then replaced by StopProgressBar.
        /// </summary>
        public Dictionary<UAServerManager, UAServerCreator> InstallServers { get; set; } = new Dictionary<UAServerManager, UAServerCreator>();
        public Dictionary<UAServerManager, UAServerCreator> UninstallServers { get; set; } = new Dictionary<UAServerManager, UAServerCreator>();
        public bool AsyncInstall { get; set; } = true;
        public bool AsyncUninstall { get; set; } = true;
        public bool AsyncSetup { get; set; } = false;
        public bool RestartProgress { get; set; } = false;

        /// <summary>
        /// Filled by SaveState and read only by the Cancel handler.
        /// </summary>
        private Dictionary<UAServerManager, ServerStateContainer> m_state = new Dictionary<UAServerManager, ServerStateContainer>();
        /// <summary>
        /// True while LoadDataGridView or UpdateServer is running; CellValueChanged returns at once
        /// while it is set.
        /// </summary>
        private bool Loading = false;

        public bool AsynchronousInvoke { get; private set; } = true;

        public delegate void UpdateProgressBarDelegate();
        public delegate void OpenModularDialogDelagate(KeyValuePair<UAServerManager, UAServerCreator> kvp);
        /// <summary>
        /// Event payload for an "UpdateServers" request. Since servers is passed as a single object
        /// to a params array, Arguments holds one element, the servers dictionary.
        /// </summary>
        public class SetupPropertyChangedEventArgs : PropertyChangedEventArgs
        {
            public object[] Arguments { get; set; }
            public bool AsyncRefresh { get; set; } = true;
            public bool CloseDialog { get; set; } = false;
            public bool RunAsync { get; set; } = true;
            public bool TestConnection { get; set; } = true;

            #region install/uninstall
            // install server leave null if update is not required.
            public Dictionary<UAServerManager, UAServerCreator> InstallServers { get; set; } = new Dictionary<UAServerManager, UAServerCreator>();

            // uninstall server(s) leave null if update is not required.
            public Dictionary<UAServerManager, UAServerCreator> UninstallServers { get; set; } = new Dictionary<UAServerManager, UAServerCreator>();

            #endregion

            public OpenModularDialogDelagate OpenModularDialog { get; set; }
            public KeyValuePair<UAServerManager, UAServerCreator> ModularServerConfigurator
            {
                get { return da; }
                set { da = value; }
            }
            /// <summary>
            /// Stays at its default pair, with null key and value, unless UpdateAllServersInner
            /// fills it in.
            /// </summary>
            private KeyValuePair<UAServerManager, UAServerCreator> da = new KeyValuePair<UAServerManager, UAServerCreator>();

            /// <summary>
            /// Set to the dialog itself, so the subscriber drives this dialog's progress view.
            /// </summary>
            public CommonInterfaces.IUpdateProgressBar UpdateProgressBar;

            public SetupPropertyChangedEventArgs(string name, params object[] args) : base(name)
            {
                this.Arguments = args;
            }
        }

        /// <summary>
        /// Immutable snapshot of a row's three check boxes, taken by SaveState.
        /// </summary>
        public class ServerStateContainer
        {
            public bool Enabled { get; private set; }
            public bool RunAsService { get; private set; }
            public bool RunDaMimic { get; private set; }
            public ServerStateContainer(bool enabled, bool service, bool mimic)
            {
                this.Enabled = enabled;
                this.RunAsService = service;
                this.RunDaMimic = mimic;
            }
        }

        /// <summary>
        /// With no subscriber, UpdateAllServers and UpdateServer return before showing any
        /// progress.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// A row whose manager is of STORE_FORWARD type on the left compares as smaller. Other rows
        /// are ordered by the friendly name of the manager's service name using string.CompareTo.
        /// Casting the Tag throws for rows that carry no pair, and SortGridView logs that
        /// exception.
        /// </summary>
        private class RowComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                DataGridViewRow r1 = (DataGridViewRow)x;
                DataGridViewRow r2 = (DataGridViewRow)y;

                KeyValuePair<UAServerManager, UAServerCreator> leftKvp = (KeyValuePair<UAServerManager, UAServerCreator>)r1.Tag;
                KeyValuePair<UAServerManager, UAServerCreator> rightKvp = (KeyValuePair<UAServerManager, UAServerCreator>)r2.Tag;

                if (leftKvp.Key.UAServerType == UAServerCreator.ServerType.STORE_FORWARD)
                {
                    return -1; // move to top.
                }

                string comparer = CommonInterfaces.Utilities.GetServiceUserFriendlyName(leftKvp.Key.ServiceName);
                string value = CommonInterfaces.Utilities.GetServiceUserFriendlyName(rightKvp.Key.ServiceName);
                return comparer.CompareTo(value);
            }
        }
    }
}
