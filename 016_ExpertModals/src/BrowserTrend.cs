using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Expert_Server_Configuration;
using Resources;

namespace ExpertModals
{
    /// <summary>
    /// Trend window: the Rest API server's trend page (/trend) in a web browser, showing the items
    /// of a BrowserTrendGroup. The static members build and enable the "Trend" context menus of the
    /// main window and the UA forward tabs and open the windows from them.
    /// </summary>
    public class BrowserTrend : Form
    {
        public delegate void WriteEventErrorHandler(string user_friendly_name, string format, params object[] obj);

        /// <summary>
        /// Reports errors of the trend menus and windows to the host's event log.
        /// </summary>
        public static event WriteEventErrorHandler WriteEventError;

        /// <summary>
        /// The Rest API server's web endpoint the trend page is read from.
        /// </summary>
        public static string WebServerEndpoint { get; set; } = "https://localhost:57443";

        /// <summary>
        /// Set by the main window: the web endpoint of its Rest API server, which it sets up and
        /// starts when it does not run.
        /// </summary>
        public static Func<string> GetWebServerEndpoint { get; set; }

        /// <summary>
        /// Set by a UA forward tab: returns the items selected in it.
        /// </summary>
        public static Func<List<EItem>> GetItemsFromUAForwardTab { get; set; }

        private static readonly List<BrowserTrend> m_open_trends = new List<BrowserTrend>();
        private static int m_trend_count = 0;

        private readonly WebBrowser m_browser = new WebBrowser();
        private readonly string m_endpoint;

        /// <summary>
        /// The items this window trends.
        /// </summary>
        public BrowserTrendGroup Group { get; } = new BrowserTrendGroup();

        public BrowserTrend(BrowserTrendGroup group)
        {
            Text = "Trend " + ++m_trend_count;
            Width = 900;
            Height = 600;
            m_browser.Dock = DockStyle.Fill;
            m_browser.ScriptErrorsSuppressed = true;
            m_browser.ObjectForScripting = new WebBrowserLogger();
            Controls.Add(m_browser);
            Group.AddRange(group);
            FormClosed += (s, e) => m_open_trends.Remove(this);
            m_open_trends.Add(this);
            m_endpoint = GetWebServerEndpoint?.Invoke() ?? WebServerEndpoint;
            Navigate();
        }

        /// <summary>
        /// The trend page address with the items' API IDs as the "items" query, comma separated.
        /// </summary>
        public string TrendUrl
        {
            get
            {
                string items = string.Join(",", Group.Select(i => Uri.EscapeDataString(i.EItem != null ? BrowserTrendItem.GetApiItemID(i.EItem) : i.ItemID)));
                return m_endpoint.TrimEnd('/') + "/trend?items=" + items;
            }
        }

        /// <summary>
        /// Adds items (those not yet in it) and reloads the page.
        /// </summary>
        public void AddItems(List<EItem> items)
        {
            foreach (EItem item in items)
            {
                var trenditem = new BrowserTrendItem(item);
                if (!Group.Any(i => i.ItemID == trenditem.ItemID))
                    Group.Add(trenditem);
            }
            Navigate();
        }

        private void Navigate()
        {
            try
            {
                m_browser.Navigate(TrendUrl);
            }
            catch (Exception e)
            {
                WriteEventError?.Invoke(Text, "Could not open the trend page \"{0}\": {1}", TrendUrl, e.Message);
            }
        }

        /// <summary>
        /// The group as XML, the form BrowserTrendGroup serialises to.
        /// </summary>
        public string GetGroupXml()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(BrowserTrendGroup)).Serialize(writer, Group);
                return writer.ToString();
            }
        }

        #region Menus
        /// <summary>
        /// Gives the Trend menu its sub-items: a new trend window, and one entry per open window
        /// to add the items to. The owner is the window or tab the menu belongs to.
        /// </summary>
        public static void CreateTrendSubMenuItems(ToolStripMenuItem menu, Control owner)
        {
            menu.DropDownItems.Clear();
            var newtrend = new ToolStripMenuItem("New Trend") { Tag = owner };
            newtrend.Click += TrendClickEvent;
            menu.DropDownItems.Add(newtrend);
            menu.DropDownOpening += (s, e) =>
            {
                while (menu.DropDownItems.Count > 1)
                    menu.DropDownItems.RemoveAt(1);
                foreach (BrowserTrend trend in m_open_trends)
                {
                    var add = new ToolStripMenuItem("Add to " + trend.Text) { Tag = trend };
                    add.Click += TrendClickEvent;
                    menu.DropDownItems.Add(add);
                }
            };
        }

        /// <summary>
        /// Shows and enables the Trend menu (and its sub-items) for the selected items, which it keeps
        /// for its sub-items. Only items with a server can be trended.
        /// </summary>
        public static void EnableTrendToolStripMenuItem(ToolStripMenuItem menu, List<EItem> items)
        {
            menu.Visible = true;
            foreach (ToolStripItem stripitem in menu.DropDownItems) stripitem.Visible = true;
            menu.Tag = items;
            menu.Enabled = items != null && items.Count > 0 && items.All(i => i.Server != null);
        }

        public static void EnableTrendToolStripMenuItem(ToolStripMenuItem menu, Dictionary<UAItem, ItemInformation> items)
        {
            EnableTrendToolStripMenuItem(menu, items?.Keys.Cast<EItem>().ToList());
        }

        /// <summary>
        /// Click of a Trend menu entry: opens a new trend window, or adds to the open one the entry
        /// names, with the items kept by the parent menu or by the Trend entry itself (or those of
        /// the UA forward tab).
        /// </summary>
        public static void TrendClickEvent(object sender, EventArgs e)
        {
            var entry = sender as ToolStripMenuItem;
            try
            {
                // The Trend entry clicked itself keeps the items, as the parent of its sub-items does.
                var menu = entry?.OwnerItem as ToolStripMenuItem ?? entry;
                List<EItem> items = menu?.Tag as List<EItem>;
                // A tab (not a form) owns the menu: the tab hands over its selected items itself.
                var owner = menu?.DropDownItems.Count > 0 ? menu.DropDownItems[0].Tag as Control : null;
                if (owner != null && !(owner is Form) && GetItemsFromUAForwardTab != null)
                    items = GetItemsFromUAForwardTab();
                if (items == null || items.Count == 0)
                    return;

                if (entry.Tag is BrowserTrend trend)
                {
                    trend.AddItems(items);
                    trend.BringToFront();
                }
                else
                {
                    new BrowserTrend(new BrowserTrendGroup(items)).Show();
                }
            }
            catch (Exception error)
            {
                WriteEventError?.Invoke(entry?.Text ?? "Trend", "Could not open the trend: {0}", error.Message);
            }
        }

        /// <summary>
        /// Reads the item information node of each UA forward tab item from the tab's UA server.
        /// Items whose information can't be read are left out.
        /// </summary>
        public static Dictionary<UAItem, ItemInformation> GetItemInformationPairs(UAServerManager manager, List<UAItem> items)
        {
            var result = new Dictionary<UAItem, ItemInformation>();
            foreach (UAItem item in items)
            {
                try
                {
                    (manager?.Server ?? item.Server as UAServer).ReadItems(new List<EItem> { item });
                    string text = item.Properties.Value?.ToString();
                    if (string.IsNullOrEmpty(text))
                        continue;
                    var information = new ItemInformation();
                    information.UpdateItemInformation(text);
                    result[item] = information;
                }
                catch (Exception error)
                {
                    WriteEventError?.Invoke(item.ToString(), "Could not read the item information: {0}", error.Message);
                }
            }
            return result;
        }
        #endregion
    }
}
