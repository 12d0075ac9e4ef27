/*
 * Shows one listening port of a watched service's process as a ListView row: the process name,
 * then seven subitems for process ID, protocol, local address, port, TCP state, runtime and
 * timestamp. The constructor registers the row in a static table by process ID and builds the
 * subitems. It sets Name to the connection key so the owning collection can find the row in the
 * ListView, then runs a forced Update to fill the columns. Later Update calls rewrite the columns
 * only when the TCP state changes, but refresh the runtime column of module connections on every
 * call.
 */
using static LiteInterfaces.NetworkStatistics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows.Forms;

using TcpState = System.Net.NetworkInformation.TcpState;
using Color = System.Drawing.Color;

namespace OPC_Expert_Service_Assistant.Controls
{
    public class ListeningPortListViewItem : ListViewItem, INetworkListViewItem
    {
        public NetworkConnectionWrapper INetworkConnection { get; set; }
        public ListView? ListeningPortListView { get; private set; }
        /// <summary>
        /// The constructor reads Process.ProcessName, so the watcher's Process must be set when a
        /// row is built.
        /// </summary>
        public Process Process => this.ServiceWatcher.Process;
        /// <summary>
        /// Keyed by process ID, so a second row from the same process replaces the first entry.
        /// </summary>
        public static Dictionary<uint, ListeningPortListViewItem> Instances { get; set; } = new Dictionary<uint, ListeningPortListViewItem>();
        public ServiceWatcher ServiceWatcher { get; private set; }
        public string Key => m_key;
        public bool MarkedForDeletion { get; set; }
        public bool Visible { get; set; } = true;

        private ListViewSubItem? m_process_id;
        private ListViewSubItem? m_protocol;
        private ListViewSubItem? m_address;
        private ListViewSubItem? m_port;
        private ListViewSubItem? m_state;
        private ListViewSubItem? m_runtime;
        private ListViewSubItem? m_timestamp;
        private string m_key;

        public ListeningPortListViewItem(ListView listview, ServiceWatcher watcher, NetworkConnectionWrapper connection)
        {
            ListeningPortListViewItem.Instances[connection.ProcessID] = this;
            // Lets subitems keep their own colors, such as the state cell.
            UseItemStyleForSubItems = false;
            ListeningPortListView = listview;
            INetworkConnection = connection;
            ServiceWatcher = watcher;
            Text = Process.ProcessName;

            m_process_id = new ListViewSubItem(this, string.Empty);
            m_protocol = new ListViewSubItem(this, string.Empty);
            m_address = new ListViewSubItem(this, string.Empty);
            m_port = new ListViewSubItem(this, string.Empty);
            // Stays N/A in white on orange-red for UDP, since only TCP connections rewrite the
            // state cell.
            m_state = new ListViewSubItem(this, "N/A") { ForeColor = Color.White, BackColor = Color.OrangeRed };
            m_runtime = new ListViewSubItem(this, string.Empty);
            m_timestamp = new ListViewSubItem(this, string.Empty);

            SubItems.Add(m_process_id);
            SubItems.Add(m_protocol);
            SubItems.Add(m_address);
            SubItems.Add(m_port);
            SubItems.Add(m_state);
            SubItems.Add(m_runtime);
            SubItems.Add(m_timestamp);
            m_key = connection.Key;
            Name = m_key;

            // Forced so the first fill happens even for UDP.
            Update(connection, true);
        }
        /// <summary>
        /// Enable(false) switches to the row style with faded gray text (alpha 50) and marks the
        /// row for deletion, which RefreshItems reads.
        /// </summary>
        public void Enable(bool enable)
        {
            if (enable)
            {
                ForeColor = Color.Black;
                BackColor = Color.White;
            }
            else
            {
                UseItemStyleForSubItems = true;
                ForeColor = Color.FromArgb(50, Color.LightGray);
            }

            MarkedForDeletion = !enable;
        }
        public void Update(NetworkConnectionWrapper connection, bool force = false)
        {
            // Skips the rewrite unless forced: always for UDP, and for TCP when the state stored
            // in the cell's Tag equals the new one. Listen followed by Listen skips; Listen
            // followed by Closed rewrites every column and the timestamp.
            if (!force && 
                (connection.Protocol == ProtocolType.UDP || 
                 m_state.Tag is TcpState tag && tag == connection.State))
            {
                //Nothing to update
            }
            else
            {
                m_process_id.Text = connection.ProcessID.ToString();
                m_process_id.Tag = connection.ProcessID;
                m_protocol.Text = connection.Protocol.ToString();
                m_protocol.Tag = connection.Protocol;
                m_address.Text = connection.GetUserFriendlyLocalAddress();
                m_port.Text = connection.LocalPort.ToString();
                m_port.Tag = connection.LocalPort;

                if (connection.Protocol == ProtocolType.TCP)
                {
                    m_state.Text = connection.State.ToString();
                    m_state.Tag = connection.State;
                    // State.Value assumes a TCP connection always carries a state.
                    m_state.ForeColor = ListViewItemCollectionBase.GetForeColor(connection.State.Value);
                    m_state.BackColor = ListViewItemCollectionBase.GetBackColor(connection.State.Value);
                }

                m_timestamp.Text = ListViewItemCollectionBase.GetTimestamp();
            }

            if (connection.IsModule)
            {
                // TimeSpan format where dd is whole days and hh is hours 0 to 23: one day, three
                // hours, four minutes and five seconds gives 01:03:04:05.
                m_runtime.Text = string.Format("{0:dd\\:hh\\:mm\\:ss}", DateTime.Now - connection.CreateTimestamp);
            }
        }
    }
}
