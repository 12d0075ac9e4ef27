/*
 * Keeps the list view rows of one watched service's network connections in a dictionary keyed by
 * connection key, and keeps a WinForms ListView in step with it. UpdateItem creates a row the
 * first time a key appears, picking the row type from the collection's runtime subtype. It then
 * passes every connection to that row's Update. RefreshItems afterwards adds rows that are new,
 * unmarked and visible, and greys out listed rows that are marked for deletion. SetListView must
 * be called first, since UpdateItem, RefreshItems, ClearItems and Clear all use the ListView.
 * Static helpers turn TCP states and connection types into row colors and labels.
 */
using static LiteInterfaces.NetworkStatistics;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;

using TcpState = System.Net.NetworkInformation.TcpState;
using Color = System.Drawing.Color;
using OPC_Expert_Service_Assistant;

namespace OPC_Expert_Service_Assistant.Controls
{
    [SuppressMessage("Style", "IDE0300:Simplify collection initialization", Justification = "<Pending>")]
    [SuppressMessage("Style", "IDE0028:Simplify collection initialization", Justification = "<Pending>")]
    [SuppressMessage("Style", "IDE0090:Use 'new(...)'", Justification = "<Pending>")]
    public class ListViewItemCollectionBase : Dictionary<string, INetworkListViewItem>
    {
        /// <summary>
        /// Age limit in seconds for ToBeDeleted; a marked item counts as expired only when strictly
        /// more than this many seconds have passed.
        /// </summary>
        public int ConnectionTimeout { get; set; } = 30;
        public ListView ListView => m_listview;
        public ServiceWatcher ServiceWatcher => m_watcher;
        /// <summary>
        /// Time at which ToBeDeleted first saw each item.
        /// </summary>
        private Dictionary<INetworkListViewItem, DateTime> m_marked_deleted = new Dictionary<INetworkListViewItem, DateTime>();
        private ServiceWatcher m_watcher;
        private ListView m_listview;
        public ListViewItemCollectionBase(ServiceWatcher watcher) => m_watcher = watcher;
        /// <summary>
        /// The first call for an item records the time and returns false; later calls return true
        /// once the timeout has passed. With ConnectionTimeout 30 and a first call at second 0, a
        /// call at second 30 gives 30 seconds and false, and one at second 31 gives true.
        /// </summary>
        private bool ToBeDeleted(INetworkListViewItem item)
        {
            if (m_marked_deleted.ContainsKey(item) == false)
            {
                m_marked_deleted[item] = DateTime.Now;
            }
            else
            {
                TimeSpan t = DateTime.Now - m_marked_deleted[item];

                if (t.TotalSeconds > ConnectionTimeout)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Empties this collection, and the TCP subtype's Clients, with the plain dictionary Clear.
        /// It then removes every row of the ListView, including rows that did not come from this
        /// collection.
        /// </summary>
        public void ClearItems()
        {
            if (this is TcpConnectionListViewItemCollection t)
            {
                t.Clients.Clear();
            }

            base.Clear();
            ListView.Items.Clear();
        }
        /// <summary>
        /// An item with an existing key replaces the old entry; the row reaches the ListView only
        /// through RefreshItems.
        /// </summary>
        public void AddItem(INetworkListViewItem item) => this[item.Key] = item;
        /// <summary>
        /// Removes the dictionary entry only; a row already in the ListView stays there.
        /// </summary>
        public void RemoveItem(INetworkListViewItem item) => Remove(item.Key);
        public void SetListView(ListView listview) => m_listview = listview;
        /// <summary>
        /// Sets the Visible flag only. RefreshItems reads it, adds only visible rows and does not
        /// remove rows already listed.
        /// </summary>
        public void ShowItems(bool visible)
        {
            foreach (var item in this)
            {
                item.Value.Visible = visible;
            }
        }
        /// <summary>
        /// Overridable so subtypes can act before a row is created or updated, as the
        /// listening-port collection does.
        /// </summary>
        public virtual void UpdateItem(NetworkConnectionWrapper connection)
        {
            if (ListView == null)
            {
                throw new ArgumentNullException(nameof(ListView));
            }

            string id = connection.Key;

            // The row type follows the collection's runtime type. For any other subtype no row is
            // created, so TryGetValue below fails and the connection is ignored.
            if (ContainsKey(id) == false)
            {
                if (this is NetworkActivityListViewItemCollection)
                {
                    this[id] = new NetworkActivityListViewItem(ListView, this.ServiceWatcher, connection);
                }
                else if (this is ListeningPortListViewItemCollection)
                {
                    this[id] = new ListeningPortListViewItem(ListView, this.ServiceWatcher, connection);
                }
                else if (this is TcpConnectionListViewItemCollection)
                {
                    this[id] = new TcpConnectionListViewItem(ListView, this.ServiceWatcher, connection);
                }
            }

            // Also runs for rows just created, so a new row gets Update right after its
            // constructor.
            if (TryGetValue(id, out var entries))
            {
                entries.Update(connection);
            }
        }

        /// <summary>
        /// Rows are matched to the ListView by Name, which each row sets to its key, so
        /// ListView.Items.ContainsKey(key) finds them. A listed row marked for deletion is greyed
        /// by Enable(false); an unlisted row is added only when unmarked and visible.
        /// </summary>
        public void RefreshItems()
        {
            // Iterates a snapshot copy, so changes to the dictionary during the loop do not break
            // enumeration.
            foreach (var kvp in this.ToList())
            {
                if (ListView.Items.ContainsKey(kvp.Key))
                {
                    if (kvp.Value.MarkedForDeletion)
                    {
                        kvp.Value.Enable(false);
                    }
                }
                else
                {
                    if (kvp.Value.MarkedForDeletion == false && kvp.Value.Visible)
                    {
                        ListView.Items.Add((ListViewItem)kvp.Value);
                    }
                }
            }

            // The TCP subtype keeps client rows in its own Clients dictionary, which gets the same
            // treatment.
            if (this is TcpConnectionListViewItemCollection t)
            {
                foreach (var kvp in t.Clients.ToList())
                {
                    if (ListView.Items.ContainsKey(kvp.Key))
                    {
                        if (kvp.Value.MarkedForDeletion)
                        {
                            kvp.Value.Enable(false);
                        }
                    }
                    else
                    {
                        if (kvp.Value.MarkedForDeletion == false && kvp.Value.Visible)
                        {
                            ListView.Items.Add(kvp.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides Dictionary.Clear: removes this collection's rows from the ListView one by one,
        /// then empties the dictionary. Calls through a Dictionary-typed reference reach the base
        /// method and leave the rows listed.
        /// </summary>
        public new void Clear()
        {
            if (ListView == null)
            {
                throw new ArgumentNullException(nameof(ListView));
            }

            foreach (var kvp in this.ToList())
            {
                ListView.Items.Remove((ListViewItem)kvp.Value);
            }

            base.Clear();
        }

        /// <summary>
        /// Gives white text for Closed, Closing and any unlisted state, and black for the rest. It
        /// pairs with GetBackColor: Closed gives white on red, Established gives black on light
        /// green.
        /// </summary>
        public static Color GetForeColor(TcpState state)
        {
            switch (state)
            {
                case TcpState.Closed:
                    return Color.White;
                case TcpState.Listen:
                    return Color.Black;
                case TcpState.SynSent:
                    return Color.Black;
                case TcpState.SynReceived:
                    return Color.Black;
                case TcpState.Established:
                    return Color.Black;
                case TcpState.FinWait1:
                case TcpState.FinWait2:
                    return Color.Black;
                case TcpState.CloseWait:
                    return Color.Black;
                case TcpState.Closing:
                    return Color.White;
                case TcpState.LastAck:
                    return Color.Black;
                case TcpState.TimeWait:
                    return Color.Black;
                case TcpState.DeleteTcb:
                    return Color.Black;
                default:
                    return Color.White;
            }
        }
        public static Color GetBackColor(TcpState state)
        {
            switch (state)
            {
                case TcpState.Closed:
                    return Color.Red;
                case TcpState.Listen:
                    return Color.LightBlue;
                case TcpState.SynSent:
                    // Alpha 150 of 255 makes this shade partly transparent.
                    return Color.FromArgb(150, 230, 225, 220);
                case TcpState.SynReceived:
                    return Color.White;
                case TcpState.Established:
                    return Color.LightGreen;
                case TcpState.FinWait1:
                case TcpState.FinWait2:
                    return Color.White;
                case TcpState.CloseWait:
                    return Color.Orange;
                case TcpState.Closing:
                    return Color.DarkOrange;
                case TcpState.LastAck:
                    return Color.White;
                case TcpState.TimeWait:
                    return Color.White;
                case TcpState.DeleteTcb:
                    return Color.White;
                default:
                    return Color.White;
            }
        }
        /// <summary>
        /// Custom DateTime format with escaped colons, where dd is the day of the month and hh the
        /// 12-hour clock. The 5th of a month at 14:07:09 gives 05:02:07:09; month and year are not
        /// shown.
        /// </summary>
        public static string GetTimestamp()
        {
            var now = DateTime.Now;
            return string.Format("{0:dd\\:hh\\:mm\\:ss}", now);
        }
        /// <summary>
        /// Ignores its argument and always returns black.
        /// </summary>
        public static Color GetConnectionTypeForeColor(INetworkConnectionType connection)
        {
            return Color.Black;
        }
        public static Color GetConnectionTypeBackColor(INetworkConnectionType connection)
        {
            switch (connection)
            {
                case INetworkConnectionType.TcpIncomingConnection:
                    // Alpha 1 of 255 makes this color almost fully transparent.
                    return Color.FromArgb(1, 230, 171, 135);
                case INetworkConnectionType.TcpOutgoingConnection:
                    return Color.LightGoldenrodYellow;
                default:
                    return Color.White;
            }
        }
        /// <summary>
        /// TCP and UDP listeners share the label Listener; unlisted types fall back to the enum
        /// member name.
        /// </summary>
        public static string GetConnectionTypeDescription(INetworkConnectionType connection)
        {
            switch (connection)
            {
                case INetworkConnectionType.TcpIncomingConnection:
                    return "Incoming";
                case INetworkConnectionType.TcpOutgoingConnection:
                    return "Outgoing";
                case INetworkConnectionType.TcpListener:
                    return "Listener";
                case INetworkConnectionType.UdpListener:
                    return "Listener";
                default:
                    return connection.ToString();
            }
        }
    }
}
