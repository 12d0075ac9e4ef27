using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Debugging;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Nodes = CommonInterfaces.Interfaces.Nodes;

namespace OPCExpert
{
    /// <summary>
    /// Bridging items to archive and publishing servers, the data handed on by drag and drop and the
    /// clipboard, trends and exports of bridge items.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Bridging

        /// <summary>
        /// Bridges every item to a new item of the archive or publishing server (CSV file, MQTT, Azure,
        /// REST, SQL): the destination item takes the item's name and alias, and the bridges are
        /// subscribed, one request per update rate.
        /// </summary>
        private void BridgeArchiveItemsToServer(EServer server, List<EItem> items)
        {
            if (server == null || items == null || items.Count == 0) return;
            if (server is SQLArchiveServer sql)
            {
                CreateArchiveItems(sql, items, true);
                return;
            }

            var byrate = new Dictionary<int, List<EItem>>();
            int bridged = 0;
            foreach (EItem source in items)
            {
                EItem destination = CreateDestinationItem(server, source);
                if (destination == null) continue;
                EVirtualItem bridge = BridgeItems(source, destination, false);
                if (bridge == null) continue;
                bridge.EnableOnAdd = true;
                destination.Tag = bridge;
                string key = destination.GetItemIdentifier();
                if (!server.Items.ContainsKey(key))
                    server.Items.Add(key, destination);
                if (!byrate.TryGetValue(bridge.Properties.UpdateRate, out List<EItem> group))
                    byrate[bridge.Properties.UpdateRate] = group = new List<EItem>();
                group.Add(bridge);
                bridged++;
            }

            foreach (KeyValuePair<int, List<EItem>> group in byrate)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += BackgroundThread_Work;
                worker.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                worker.RunWorkerAsync(new List<object> { new MethodToPerform(Method.SubscribeItems), group.Value, group.Key });
            }

            ResourceInfo info = new ResourceInfo(server.UserFriendlyName, server.Computer?.UserFriendlyName ?? "N/A");
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = bridged == items.Count ? ResourceInfo.Level.Information : ResourceInfo.Level.Warning;
            info.ErrorCode = 0x87000000;
            info.Description = "Bridged " + bridged + " of " + items.Count + " item(s) to " + server.GetResourceTypeString(false) + " \"" + server.UserFriendlyName + "\".";
            SendMessageToListView(info);
        }

        /// <summary>
        /// The archive bridges of a CSV archive: one CSV item of the archive server a source item, fed
        /// by a virtual item that archives the source's values (the archive tab hosts them).
        /// </summary>
        private List<EVirtualItem> CreateVirtualCSVItems(CSVSArchiveServer server, List<EItem> items)
        {
            var result = new List<EVirtualItem>();
            if (server == null || items == null) return result;
            foreach (EItem source in items)
            {
                EItem destination = CreateDestinationItem(server, source);
                if (destination == null) continue;
                EVirtualItem archive = CreateVirtualItem(source, destination);
                archive.Archiving = true;
                Expert_Server_Configuration.UAServerCreator.SetVirtualItemName(archive, Expert_Server_Configuration.UAServerCreator.ServerType.Archive);
                result.Add(archive);
            }
            return result;
        }

        /// <summary>The item of an archive or publishing server that receives the values of the source item.</summary>
        private static EItem CreateDestinationItem(EServer server, EItem source)
        {
            string path = $"{source.Server?.Computer?.BrowsePath}.{source.Server?.ProgID}.{source.GetItemIdentifier()}";
            ItemProperties properties = new ItemProperties { DataType = source.Properties.DataType, UseStatusCode = source.Properties.UseStatusCode };
            string alias = source.Alias ?? source.UserFriendlyName;
            EItem destination;
            switch (server)
            {
                case CSVBundleServer _:
                    destination = new CSVItem(server, source.UserFriendlyName, path, properties);
                    break;
                case MqttServerPublisher _:
                    destination = new MqttItem(server, path, properties, source);
                    break;
                case AzureServer _:
                    destination = new AzureItem(server, path, properties);
                    break;
                case RestApiServer _:
                    destination = new RestApiItem(server, path, properties);
                    break;
                default:
                    LogTrace.WriteError("Items can't be archived to " + server.GetType().Name + " \"" + server.UserFriendlyName + "\"");
                    return null;
            }
            destination.Alias = alias;
            return destination;
        }

        /// <summary>
        /// Writes bridge or calculation items (as the bridge tabs list them) to a CSV file: a header of
        /// the columns, then one line an item with the inputs, outputs or both as asked.
        /// </summary>
        private void ExportToCSVNew(List<Excelxml.ExcelColumns.Column> columns, List<Expert_Server_Configuration.ItemInformation> items, Excelxml.ExportType exporttype, string filename)
        {
            if (items == null || columns == null || columns.Count == 0) return;
            StringBuilder csv = new StringBuilder();
            csv.AppendLine(string.Join(",", columns.Select(c => c.ToFriendlyString())));
            foreach (Expert_Server_Configuration.ItemInformation item in items)
                csv.AppendLine(item.GetCSV(columns, exporttype));
            File.WriteAllText(filename, csv.ToString());

            ResourceInfo info = new ResourceInfo("N/A", Environment.MachineName);
            info.Source = "OPC Expert";
            info.Date = DateTime.Now;
            info.MessageLevel = ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = "OPC Expert created a csv file called \"" + filename + "\" containing " + items.Count + " bridge item(s).";
            SendMessageToListView(info);
        }

        #endregion

        #region Drag and drop, clipboard

        /// <summary>
        /// The data handed on when nodes or list rows are dragged or copied: the tree node and its
        /// resource, or the list and its selected items, and as text their CSV lines (the save-file
        /// columns with a header when isConfig, else the items' identifiers).
        /// </summary>
        private DataObject CreateDataTransferObject(object sender, bool isConfig)
        {
            DataObject data = new DataObject();
            List<EItem> items = new List<EItem>();

            if (sender is TreeView tree && tree.SelectedNode != null)
            {
                TreeNode node = tree.SelectedNode;
                data.SetData(typeof(TreeNode).ToString(), node);
                if (node.Tag is EItem item)
                {
                    data.SetData(typeof(EItem).ToString(), item);
                    items.Add(item);
                }
                else if (node.Tag is EServer server)
                {
                    data.SetData(typeof(EServer).ToString(), server);
                }
            }
            else if (sender is ListView list && m_Listviews.TryGetValue(list, out List<EItem> shown))
            {
                foreach (int index in list.SelectedIndices)
                    if (index >= 0 && index < shown.Count) items.Add(shown[index]);
                data.SetData(typeof(ListView).ToString(), list);
                data.SetData(typeof(List<EItem>).ToString(), items);
            }
            else
            {
                return data;
            }

            if (items.Count > 0)
            {
                StringBuilder text = new StringBuilder();
                if (isConfig)
                {
                    List<Excelxml.ExcelColumns.Column> columns = Excelxml.ExcelColumns.RegularItemColumnsDefaultSaveConfig;
                    text.AppendLine(string.Join(",", columns.Select(c => c.ToFriendlyString())));
                    foreach (EItem item in items) text.AppendLine(item.GetCSV(columns));
                }
                else
                {
                    foreach (EItem item in items) text.AppendLine(item.GetItemIdentifier());
                }
                data.SetText(text.ToString());
            }
            return data;
        }

        /// <summary>The resource being dragged: a tree node's resource, an item, a server or the first of a list of items.</summary>
        private Resource GetResourceFromClipBoard(DragEventArgs e)
        {
            IDataObject data = e?.Data;
            if (data == null) return null;
            if (data.GetDataPresent(typeof(TreeNode).ToString(), false))
                return (data.GetData(typeof(TreeNode).ToString()) as TreeNode)?.Tag as Resource;
            if (data.GetDataPresent(typeof(EItem).ToString(), false))
                return data.GetData(typeof(EItem).ToString()) as EItem;
            if (data.GetDataPresent(typeof(EServer).ToString(), false))
                return data.GetData(typeof(EServer).ToString()) as EServer;
            if (data.GetDataPresent(typeof(List<EItem>).ToString(), false))
                return (data.GetData(typeof(List<EItem>).ToString()) as List<EItem>)?.FirstOrDefault();
            return null;
        }

        #endregion

        #region Trends

        /// <summary>
        /// The items whose values a trend plots: a bridge or calculation is plotted by the item it
        /// writes, any other item as it is.
        /// </summary>
        private List<EItem> GetDataTransferItems(List<EItem> items)
        {
            var result = new List<EItem>();
            if (items == null) return result;
            foreach (EItem item in items)
            {
                EItem plotted = item is EVirtualItem bridge && bridge.DestinationItem != null ? bridge.DestinationItem : item;
                if (plotted?.Server?.Computer != null && !result.Contains(plotted))
                    result.Add(plotted);
            }
            return result;
        }

        /// <summary>
        /// Opens a trend window that plots the items live (it reads them through the OPC Expert UA
        /// Server of their computer), kept until it is closed.
        /// </summary>
        private void CreateNewTrendClient(List<EItem> items)
        {
            if (items == null || items.Count == 0) return;
            int key;
            Resources.Modals.TrendClient trend;
            lock (TrendDictionaryLock)
            {
                key = TrendDictionary.Count == 0 ? 0 : TrendDictionary.Keys.Max() + 1;
                trend = new Resources.Modals.TrendClient { pKey = key, delFormDeleted = RemoveTrendModal };
                TrendDictionary.Add(key, trend);
            }
            foreach (EItem item in items)
                trend.AddItem(item.Server.Computer.BrowsePath, item.Server.ProgID, item.BrowsePath);
            trend.StartTrending();
            trend.Show();
        }

        #endregion
    }
}
