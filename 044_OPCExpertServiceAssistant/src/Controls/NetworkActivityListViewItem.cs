/*
 * Row type for the network activity collection. The constructor stores the ListView, watcher and
 * connection. It sets Name to the connection key, which RefreshItems uses to find the row in the
 * ListView. It adds no subitems or text, and Update leaves the row as it is.
 */
using static LiteInterfaces.NetworkStatistics;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Color = System.Drawing.Color;

namespace OPC_Expert_Service_Assistant.Controls
{
    public class NetworkActivityListViewItem : ListViewItem, INetworkListViewItem
    {
        public NetworkConnectionWrapper NetworkConnectionWrapper { get; set; }
        public ListView? NetworkActivityListView { get; private set; }
        public static Dictionary<uint, TcpConnectionListViewItem> Instances { get; set; } = new Dictionary<uint, TcpConnectionListViewItem>();
        public string Key => m_key;
        public bool MarkedForDeletion { get; set; }
        public ServiceWatcher ServiceWatcher { get; private set; }
        /// <summary>
        /// Reads the watcher's Process on each access.
        /// </summary>
        public Process Process => this.ServiceWatcher.Process;
        public bool Visible { get; set; } = true;
        private ListViewSubItem m_process_id;
        private ListViewSubItem m_protocol;
        private ListViewSubItem m_address;
        private ListViewSubItem m_port;
        private string m_key;
        public NetworkActivityListViewItem(ListView listview, ServiceWatcher watcher, NetworkConnectionWrapper connection)
        {
            UseItemStyleForSubItems = false;
            ServiceWatcher = watcher;
            NetworkActivityListView = listview;
            NetworkConnectionWrapper = connection;
            m_key = connection.Key;
            Name = m_key;
        }
        /// <summary>
        /// Disabling switches to the row style with faded gray text (alpha 50) and sets
        /// MarkedForDeletion; enabling sets black on white and clears the mark.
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
        }

    }
}
