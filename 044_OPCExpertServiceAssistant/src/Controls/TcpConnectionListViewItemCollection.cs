/*
 * Builds and refreshes Windows Forms list rows for network connections. TcpClientListViewItem and
 * TcpConnectionListViewItem each lay out the same ten sub-items after the process name. Each fills
 * them in Update from a NetworkConnectionWrapper, using colour and text helpers on
 * ListViewItemCollectionBase, and the two differ in where the process comes from. Each constructor
 * ends with a forced Update, so a new row is fully populated before it is used.
 * TcpConnectionListViewItemCollection keeps client rows in a dictionary keyed by connection.Key,
 * creating a row the first time a key appears and calling the unforced Update on every report.
 */
using System;
using System.Collections.Generic;

using System.Net.NetworkInformation;

using System.Windows.Forms;
using static LiteInterfaces.NetworkStatistics;

namespace OPC_Expert_Service_Assistant.Controls
{
    /// <summary>
    /// A row for a connection whose owning process is looked up from the connection's process id
    /// rather than taken from the watcher.
    /// </summary>
    public class TcpClientListViewItem
        : ListViewItem
        , INetworkListViewItem
    {
        /// <summary>
        /// Resolved once in the constructor; a later Update with a different ProcessID changes the
        /// id column but not this process or the row's name text.
        /// </summary>
        private System.Diagnostics.Process m_process;
        /// <summary>
        /// Sub-item handles are kept so Update can rewrite cells in place instead of looking them
        /// up by index.
        /// </summary>
        private ListViewItem.ListViewSubItem m_process_id;
        private ListViewItem.ListViewSubItem m_protocol;
        private ListViewItem.ListViewSubItem m_source_address;
        private ListViewItem.ListViewSubItem m_source_port;
        private ListViewItem.ListViewSubItem m_destination_address;
        private ListViewItem.ListViewSubItem m_destination_port;
        private ListViewItem.ListViewSubItem m_state;
        private ListViewItem.ListViewSubItem m_runtime;
        private ListViewItem.ListViewSubItem m_timestamp;
        private ListViewItem.ListViewSubItem m_connection_type;

        /// <summary>
        /// Copied from connection.Key at construction and used as the row's Name; the collection
        /// uses the same key in Clients.
        /// </summary>
        private string m_key;

        public LiteInterfaces.NetworkStatistics.NetworkConnectionWrapper ConnectionWrapper { get; set; }

        /// <summary>
        /// A plain flag on this class; ListViewItem has no Visible of its own, so setting it does
        /// not add the row to the ListView or remove it.
        /// </summary>
        public bool Visible { get; set; } = true;

        public ListView ListeningPortListView { get; private set; }

        public ServiceWatcher ServiceWatcher { get; private set; }

        public string Key { get { return m_key; } }

        public System.Diagnostics.Process Process { get { return this.m_process; } }
        public bool MarkedForDeletion { get; set; }

        public TcpClientListViewItem(
            ListView listview,
            ServiceWatcher watcher,
            LiteInterfaces.NetworkStatistics.NetworkConnectionWrapper connection
            ) : base()
        {
            // GetProcessById throws if no process with that id is running, so a connection whose
            // process has already exited cannot get a row.
            this.m_process = System.Diagnostics.Process.GetProcessById((int)connection.ProcessID);

            // Turned off so the per-cell colours that Update sets for state and connection type
            // are drawn; Enable(false) turns it back on to grey the whole row.
            this.UseItemStyleForSubItems = false;
            this.ListeningPortListView = listview;
            this.ConnectionWrapper = connection;
            this.ServiceWatcher = watcher;

            this.m_key = connection.Key;
            this.Name = this.m_key;
            // Column zero shows the process name; the ten sub-items added below fill the columns
            // after it.
            this.Text = this.m_process.ProcessName;

            this.m_process_id = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_protocol = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_connection_type = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_source_address = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_source_port = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_destination_address = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_destination_port = new ListViewItem.ListViewSubItem(this, string.Empty);
            // Placeholder text that the forced Update at the end of the constructor overwrites.
            this.m_state = new ListViewItem.ListViewSubItem(this, "N/A");
            this.m_runtime = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_timestamp = new ListViewItem.ListViewSubItem(this, string.Empty);

            // The add order fixes column positions: id, protocol, connection type, source address
            // and port, destination address and port, state, runtime, timestamp.
            this.SubItems.Add(this.m_process_id);
            this.SubItems.Add(this.m_protocol);
            this.SubItems.Add(this.m_connection_type);
            this.SubItems.Add(this.m_source_address);
            this.SubItems.Add(this.m_source_port);
            this.SubItems.Add(this.m_destination_address);
            this.SubItems.Add(this.m_destination_port);
            this.SubItems.Add(this.m_state);
            this.SubItems.Add(this.m_runtime);
            this.SubItems.Add(this.m_timestamp);

            // Forced so every cell is filled regardless of protocol or state.
            this.Update(connection, true);

            return;
        }

        /// <summary>
        /// Disabling greys the row and flags it for deletion; enabling sets black on white and
        /// clears the flag.
        /// </summary>
        public void Enable(bool enable)
        {
            if (enable)
            {
                this.ForeColor = System.Drawing.Color.Black;
                this.BackColor = System.Drawing.Color.White;
            }
            else
            {
                // With item style on, the sub-items' own colours stop showing and the whole row
                // takes the translucent grey set next.
                this.UseItemStyleForSubItems = true;
                // Alpha 50 out of 255 over LightGray.
                this.ForeColor = System.Drawing.Color.FromArgb(50, System.Drawing.Color.LightGray);
            }

            this.MarkedForDeletion = !enable;

            return;
        }

        /// <summary>
        /// Rewrites every cell except runtime only when forced, or for a non-UDP connection whose
        /// state differs from the one stored in the state cell's Tag. For example, a TCP row tagged
        /// Established that receives Established again keeps its cells and timestamp, while
        /// TimeWait triggers a full rewrite. A UDP row is rewritten only when forced.
        /// </summary>
        public void Update(LiteInterfaces.NetworkStatistics.NetworkConnectionWrapper connection, bool force = false)
        {
            if (force == true
                || (connection.Protocol != LiteInterfaces.NetworkStatistics.ProtocolType.UDP
                    && !(this.m_state.Tag is TcpState && (TcpState)this.m_state.Tag == connection.State))
                )
            {
                this.m_process_id.Text = connection.ProcessID.ToString();
                this.m_process_id.Tag = connection.ProcessID;

                this.m_protocol.Text = connection.Protocol.ToString();
                this.m_protocol.Tag = connection.Protocol;

                // For outgoing connections the remote endpoint goes in the source columns and the
                // local one in the destination columns; every other type shows local as source.
                if (connection.ConnectionType == LiteInterfaces.NetworkStatistics.INetworkConnectionType.TcpOutgoingConnection)
                {
                    this.m_source_address.Text = connection.GetUserFriendlyRemoteAddress();
                    this.m_source_port.Text = connection.RemotePort.ToString();
                    this.m_source_port.Tag = connection.RemotePort;

                    this.m_destination_address.Text = connection.GetUserFriendlyLocalAddress();
                    this.m_destination_port.Text = connection.LocalPort.ToString();
                    this.m_destination_port.Tag = connection.LocalPort;
                }
                else
                {
                    this.m_source_address.Text = connection.GetUserFriendlyLocalAddress();
                    this.m_source_port.Text = connection.LocalPort.ToString();
                    this.m_source_port.Tag = connection.LocalPort;

                    this.m_destination_address.Text = connection.GetUserFriendlyRemoteAddress();
                    this.m_destination_port.Text = connection.RemotePort.ToString();
                    this.m_destination_port.Tag = connection.RemotePort;
                }

                // Stored as the comparison base for the change check on the next Update.
                this.m_state.Tag = connection.State;
                this.m_state.Text = connection.State.ToString();
                // Colours are taken from the state's underlying value, so State must hold a value
                // whenever this branch runs.
                this.m_state.ForeColor = ListViewItemCollectionBase.GetForeColor(connection.State.Value);
                this.m_state.BackColor = ListViewItemCollectionBase.GetBackColor(connection.State.Value);

                this.m_connection_type.Text = ListViewItemCollectionBase.GetConnectionTypeDescription(connection.ConnectionType);
                this.m_connection_type.ForeColor = ListViewItemCollectionBase.GetConnectionTypeForeColor(connection.ConnectionType);
                this.m_connection_type.BackColor = ListViewItemCollectionBase.GetConnectionTypeBackColor(connection.ConnectionType);
                this.m_connection_type.Tag = connection.ConnectionType;

                // Marks when the cells last changed; an unchanged TCP state or an unforced UDP
                // report leaves it as it was.
                this.m_timestamp.Text = ListViewItemCollectionBase.GetTimestamp();
            }

            // Runtime is refreshed on every call for module connections, even when the change
            // check above skipped everything else.
            if (connection.IsModule == true)
            {
                // Elapsed time since CreateTimestamp as days:hours:minutes:seconds; 1 day, 2 h, 3
                // min, 4 s prints 01:02:03:04.
                this.m_runtime.Text = string.Format("{0:dd\\:hh\\:mm\\:ss}", DateTime.Now - connection.CreateTimestamp);
            }

            return;
        }
    }

    /// <summary>
    /// Same layout and update rules as TcpClientListViewItem, but the process and its name come
    /// from the ServiceWatcher instead of the connection's process id.
    /// </summary>
    public class TcpConnectionListViewItem
        : ListViewItem
        , INetworkListViewItem
    {
        private ListViewItem.ListViewSubItem m_process_id;
        private ListViewItem.ListViewSubItem m_protocol;
        private ListViewItem.ListViewSubItem m_source_address;
        private ListViewItem.ListViewSubItem m_source_port;
        private ListViewItem.ListViewSubItem m_destination_address;
        private ListViewItem.ListViewSubItem m_destination_port;
        private ListViewItem.ListViewSubItem m_state;
        private ListViewItem.ListViewSubItem m_runtime;
        private ListViewItem.ListViewSubItem m_timestamp;
        private ListViewItem.ListViewSubItem m_connection_type;

        private string m_key;

        public LiteInterfaces.NetworkStatistics.NetworkConnectionWrapper NetworkConnectionWrapper { get; set; }

        public static Dictionary<UInt32, TcpConnectionListViewItem> Instances { get; set; } = new Dictionary<uint, TcpConnectionListViewItem>();

        public bool Visible { get; set; } = true;

        public ListView NetworkActivityListView { get; private set; }

        public string Key { get { return m_key; } }
        public bool MarkedForDeletion { get; set; }
        /// <summary>
        /// Always the watcher's process, whatever ProcessID the connection reports.
        /// </summary>
        public System.Diagnostics.Process Process { get { return this.ServiceWatcher.Process; } }
        public ServiceWatcher ServiceWatcher { get; private set; }

        public TcpConnectionListViewItem(
            ListView listview,
            ServiceWatcher watcher,
            LiteInterfaces.NetworkStatistics.NetworkConnectionWrapper connection
            ) : base()
        {
            this.UseItemStyleForSubItems = false;
            this.ServiceWatcher = watcher;

            this.NetworkActivityListView = listview;
            this.NetworkConnectionWrapper = connection;

            this.m_key = connection.Key;
            this.Name = this.m_key;
            // The name comes from the watcher's process; connection.ProcessID only fills the id
            // column.
            this.Text = watcher.Process.ProcessName;

            this.m_process_id = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_protocol = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_connection_type = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_source_address = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_source_port = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_destination_address = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_destination_port = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_state = new ListViewItem.ListViewSubItem(this, "N/A");
            this.m_runtime = new ListViewItem.ListViewSubItem(this, string.Empty);
            this.m_timestamp = new ListViewItem.ListViewSubItem(this, string.Empty);

            this.SubItems.Add(this.m_process_id);
            this.SubItems.Add(this.m_protocol);
            this.SubItems.Add(this.m_connection_type);
            this.SubItems.Add(this.m_source_address);
            this.SubItems.Add(this.m_source_port);
            this.SubItems.Add(this.m_destination_address);
            this.SubItems.Add(this.m_destination_port);
            this.SubItems.Add(this.m_state);
            this.SubItems.Add(this.m_runtime);
            this.SubItems.Add(this.m_timestamp);

            // Forced for the same reason as in TcpClientListViewItem: a complete first fill.
            this.Update(connection, true);

            return;
        }

        public void Enable(bool enable)
        {
            if (enable)
            {
                this.ForeColor = System.Drawing.Color.Black;
                this.BackColor = System.Drawing.Color.White;
            }
            else
            {
                // Same grey-out as TcpClientListViewItem.Enable: row style overrides the state and
                // type cell colours.
                this.UseItemStyleForSubItems = true;
                this.ForeColor = System.Drawing.Color.FromArgb(50, System.Drawing.Color.LightGray);
            }

            this.MarkedForDeletion = !enable;

            return;
        }

        public void Update(LiteInterfaces.NetworkStatistics.NetworkConnectionWrapper connection, bool force = false)
        {
            // Same change check as TcpClientListViewItem.Update: forced, or non-UDP with a state
            // different from the tagged one.
            if (force == true
                || (connection.Protocol != LiteInterfaces.NetworkStatistics.ProtocolType.UDP
                    && !(this.m_state.Tag is TcpState && (TcpState)this.m_state.Tag == connection.State))
                )
            {
                this.m_process_id.Text = connection.ProcessID.ToString();
                this.m_process_id.Tag = connection.ProcessID;

                this.m_protocol.Text = connection.Protocol.ToString();
                this.m_protocol.Tag = connection.Protocol;

                if (connection.ConnectionType == LiteInterfaces.NetworkStatistics.INetworkConnectionType.TcpOutgoingConnection)
                {
                    this.m_source_address.Text = connection.GetUserFriendlyRemoteAddress();
                    this.m_source_port.Text = connection.RemotePort.ToString();
                    this.m_source_port.Tag = connection.RemotePort;

                    this.m_destination_address.Text = connection.GetUserFriendlyLocalAddress();
                    this.m_destination_port.Text = connection.LocalPort.ToString();
                    this.m_destination_port.Tag = connection.LocalPort;
                }
                else
                {
                    this.m_source_address.Text = connection.GetUserFriendlyLocalAddress();
                    this.m_source_port.Text = connection.LocalPort.ToString();
                    this.m_source_port.Tag = connection.LocalPort;

                    this.m_destination_address.Text = connection.GetUserFriendlyRemoteAddress();
                    this.m_destination_port.Text = connection.RemotePort.ToString();
                    this.m_destination_port.Tag = connection.RemotePort;
                }

                this.m_state.Text = connection.State.ToString();
                // Kept in Tag as the base for the next comparison.
                this.m_state.Tag = connection.State;
                this.m_state.ForeColor = ListViewItemCollectionBase.GetForeColor(connection.State.Value);
                this.m_state.BackColor = ListViewItemCollectionBase.GetBackColor(connection.State.Value);

                this.m_connection_type.Text = ListViewItemCollectionBase.GetConnectionTypeDescription(connection.ConnectionType);
                this.m_connection_type.ForeColor = ListViewItemCollectionBase.GetConnectionTypeForeColor(connection.ConnectionType);
                this.m_connection_type.BackColor = ListViewItemCollectionBase.GetConnectionTypeBackColor(connection.ConnectionType);
                this.m_connection_type.Tag = connection.ConnectionType;

                this.m_timestamp.Text = ListViewItemCollectionBase.GetTimestamp();
            }

            // Runtime is recomputed on every call for module connections, outside the change
            // check.
            if (connection.IsModule == true)
            {
                this.m_runtime.Text = string.Format("{0:dd\\:hh\\:mm\\:ss}", DateTime.Now - connection.CreateTimestamp);
            }

            return;
        }
    }

    /// <summary>
    /// Holds the client rows for one watcher; the ListView and ServiceWatcher it uses are inherited
    /// from ListViewItemCollectionBase.
    /// </summary>
    public class TcpConnectionListViewItemCollection
        : ListViewItemCollectionBase
    {
        /// <summary>
        /// One row per connection key; UpdateClient adds entries here and never removes any.
        /// </summary>
        public Dictionary<string, TcpClientListViewItem> Clients { get; set; } = new Dictionary<string, TcpClientListViewItem>();

        public TcpConnectionListViewItemCollection(ServiceWatcher watcher)
            : base(watcher)
        {
            return;
        }

        /// <summary>
        /// Creates or refreshes the row for a connection's key. A new row is built with a forced
        /// Update and then also gets the normal unforced one, which for an unchanged TCP state only
        /// touches runtime.
        /// </summary>
        public void UpdateClient(LiteInterfaces.NetworkStatistics.NetworkConnectionWrapper connection)
        {
            // Checked before anything else, so a missing ListView leaves Clients unchanged.
            if(this.ListView == null)
            {
                throw new ArgumentNullException("ListView");
            }

            string key = connection.Key;
            if (this.Clients.ContainsKey(key) == false)
            {
                this.Clients[key] = new TcpClientListViewItem(this.ListView, this.ServiceWatcher, connection);
            }

            TcpClientListViewItem item;
            // After the insert above, this lookup finds the key whether the row is new or already
            // existed.
            if (this.Clients.TryGetValue(key, out item) == true)
            {
                item.Update(connection);
            }

            return;
        }
    }
}
