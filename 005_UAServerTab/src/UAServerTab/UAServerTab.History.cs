/*
 * Adds the context-menu and drag-and-drop behaviour of the server tab control for reading item
 * history, bridging items, editing triggers and creating calculations. A history read runs in a
 * fixed order: the export dialog collects options, existing files are checked for overwrite
 * consent, a start and end time are built, OPC UA raw or processed read details are filled in, and
 * the server's results go to windows, per-item CSV files, one combined CSV, or a numbered
 * temporary CSV that is then started. The bridge and calculation paths build EVirtualItem objects
 * that pair source items with a destination item on a CSV, SQL or MQTT server, then hand them to
 * the shared ServerCreator. The trigger handlers work on the first selected item and take their
 * action lists from GetSupportedActions, whose content depends on ServerType. The handlers share
 * the selection from GetSelectedItems, ServerManager's connection state, ServerCreator,
 * VirtualServer, m_virtualItemList and the updaterecieved flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Linq;
using System.Xml.Linq;
using Resources;
using Resources.Extensions;
using ConfigurationClasses;
using Opc.Ua;
using ServerOptionsViewer;
using System.Diagnostics;
using System.Drawing.Printing;
using Expert_Server_Configuration;
using static Expert_Server_Configuration.UAServerCreator;
using CommonInterfaces;

namespace UAServerTab
{
    public partial class UAServerTab : UserControl
    {

        #region ReadHistoryClicks

        /// <summary>
        /// Runs the whole history-read flow: shows the export dialog, checks for file overwrites,
        /// turns the dialog's time settings into a UTC window, reads history for the selected
        /// items, and sends the results to exactly one output chosen by ToWindow, ToCSV or ToExcel,
        /// tested in that order.
        /// </summary>
        private void readHistoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This list is used for both the overwrite check and the read, so items removed below
            // are also left out of the history request.
            var selecteditems = GetSelectedItems();
            var hda = new Expert_Server_Configuration.Modals.ExportHistoricalData(selecteditems);

            if (hda.ShowDialog() == DialogResult.OK)
            {
                if (hda.ToCSV)
                {
                    // Creates the export folder before any file check; CreateDirectory does
                    // nothing if the folder already exists. It is created even when the files will
                    // go to the desktop.
                    Directory.CreateDirectory(hda.sFilePath);
                    int counter = 0;
                    string serverpath;

                    // In per-item mode each item gets its own file named from its Alias plus
                    // ".csv".
                    if (hda.bOnePerItem)
                    {
                        try
                        {
                            // Check for duplicates and get user consent to overwrite the file
                            var itemstoremove = new List<EItem>();
                            // Asks about each existing file separately. For example, with three
                            // selected items where one file exists and the user clicks Cancel,
                            // only the other two items are read and exported.
                            foreach (var itemtoproc in selecteditems)
                            {
                                var filename = itemtoproc.Alias;
                                if (hda.bDesktop)
                                {
                                    var docPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                    serverpath = docPath + "\\" + filename + ".csv";
                                }
                                else
                                {
                                    serverpath = hda.sFilePath + "\\" + filename + ".csv";
                                }

                                if (File.Exists(serverpath))
                                {
                                    DialogResult result1 = MessageBox.Show("This file already exists. Click OK to overwrite it.",
                                        "Overwrite File", MessageBoxButtons.OKCancel);
                                    if (result1 == DialogResult.Cancel)
                                    {
                                        itemstoremove.Add(itemtoproc);
                                    }
                                }
                            }

                            // Declined items are removed after the loop, because removing from a
                            // List while enumerating it with foreach would throw.
                            foreach (var itemtoremove in itemstoremove)
                            {
                                selecteditems.Remove(itemtoremove);
                            }

                            // If the user declined every file, there is nothing left to read, so
                            // the handler stops before contacting the server.
                            if (selecteditems.Count() == 0)
                            {
                                return;
                            }
                        }
                        catch (Exception edd)
                        {
                            // The error is only shown; execution goes on to the read with whatever
                            // items are still in the list.
                            MessageBox.Show(edd.Message, "Error", MessageBoxButtons.OK);
                        }
                    }
                    else
                    {
                        // In single-file mode sFileName is used as given, and no ".csv" extension
                        // is added.
                        var filename = hda.sFileName;
                        bool SaveFile = true;
                        if (hda.bDesktop)
                        {
                            var docPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                            serverpath = docPath + "\\" + filename;
                        }
                        else
                        {
                            serverpath = hda.sFilePath + "\\" + filename;
                        }
                        SaveFile = true;
                        // Here one Cancel aborts the whole operation, because every item shares
                        // the one file.
                        if (File.Exists(serverpath))
                        {
                            DialogResult result1 = MessageBox.Show("This file already exists. Click OK to overwrite it.",
                                "Overwrite File", MessageBoxButtons.OKCancel);
                            if (result1 == DialogResult.Cancel)
                            {
                                return;
                            }
                        }
                    }
                }

                // Both start and end are assigned in every branch below except when the
                // relative-time index is outside 0 to 5, in which case start keeps the DateTime
                // default.
                DateTime start = new DateTime();
                DateTime end = new DateTime();

                // Absolute start: the calendar date comes from dFromDate and the time of day from
                // dFromDateTime. DateTimeKind.Unspecified makes the later ToUniversalTime call
                // treat the value as local time.
                if (hda.bFromNow)
                {
                    start = new DateTime(hda.dFromDate.Year, hda.dFromDate.Month, hda.dFromDate.Day, hda.dFromDateTime.Hour, hda.dFromDateTime.Minute,
                                        hda.dFromDateTime.Second, hda.dFromDateTime.Millisecond, DateTimeKind.Unspecified);
                }
                else if (hda.bFromTime)
                {
                    // Relative start counted back from now: index 0 to 5 selects seconds, minutes,
                    // hours, days, months or years. For example, index 2 with iFromNumberChoice 6
                    // gives a start six hours before the current local time.
                    if (hda.iFromTimeFrameChoiceIndex == 0)
                    {
                        start = DateTime.Now.AddSeconds(-hda.iFromNumberChoice);
                    }
                    else if (hda.iFromTimeFrameChoiceIndex == 1)
                    {
                        start = DateTime.Now.AddMinutes(-hda.iFromNumberChoice);
                    }
                    else if (hda.iFromTimeFrameChoiceIndex == 2)
                    {
                        start = DateTime.Now.AddHours(-hda.iFromNumberChoice);
                    }
                    else if (hda.iFromTimeFrameChoiceIndex == 3)
                    {
                        start = DateTime.Now.AddDays(-hda.iFromNumberChoice);
                    }
                    else if (hda.iFromTimeFrameChoiceIndex == 4)
                    {
                        start = DateTime.Now.AddMonths(-hda.iFromNumberChoice);
                    }
                    else if (hda.iFromTimeFrameChoiceIndex == 5)
                    {
                        start = DateTime.Now.AddYears(-hda.iFromNumberChoice);
                    }

                }
                else
                {
                    // With no start option chosen, a start 30 years back acts as an open-ended
                    // lower bound.
                    start = DateTime.Now.AddYears(-30);
                }
                //current or pick time
                if (hda.bToNow)
                {
                    // The end is either the current time or an absolute date and time built the
                    // same way as the absolute start.
                    end = DateTime.Now;
                }
                else
                {
                    end = new DateTime(hda.dToDate.Year, hda.dToDate.Month, hda.dToDate.Day, hda.dToDateTime.Hour, hda.dToDateTime.Minute,
                                        hda.dToDateTime.Second, hda.dToDateTime.Millisecond, DateTimeKind.Unspecified);
                }

                // All history reads go through the server instance that ServerManager currently
                // holds.
                UAServer server = ServerManager.Server;
                // Read the history of the selected items 

                Opc.Ua.HistoryReadDetails details;
                // Raw read: no bounding values, original rather than modified values, and
                // NumValuesPerNode 0, which in OPC UA means no per-node limit on returned values.
                // Times are converted to UTC because OPC UA history times are UTC.
                if (hda.bRawData == true)
                {
                    details = new ReadRawModifiedDetails();
                    (details as ReadRawModifiedDetails).ReturnBounds = false;
                    (details as ReadRawModifiedDetails).IsReadModified = false;
                    (details as ReadRawModifiedDetails).StartTime = start.ToUniversalTime();
                    (details as ReadRawModifiedDetails).EndTime = end.ToUniversalTime();
                    (details as ReadRawModifiedDetails).NumValuesPerNode = 0;
                }
                else
                {
                    // Processed read: the server computes one aggregate value per
                    // ProcessingInterval between start and end, with the interval taken from
                    // iPeriodicNumber.
                    details = new ReadProcessedDetails();
                    (details as ReadProcessedDetails).StartTime = start.ToUniversalTime();
                    (details as ReadProcessedDetails).EndTime = end.ToUniversalTime();
                    (details as ReadProcessedDetails).ProcessingInterval = hda.iPeriodicNumber;
                    (details as ReadProcessedDetails).AggregateConfiguration.UseSlopedExtrapolation = hda.UseSlopedExtrapolation;
                    // The chosen calculation is expected to be an INode; its NodeId is converted
                    // to a NodeId and added as the only aggregate type, and the aggregate
                    // configuration asks for the server's own defaults.
                    var node = hda.CalculationsChoice as INode;
                    (details as ReadProcessedDetails).AggregateType.Add((NodeId)node.NodeId);
                    (details as ReadProcessedDetails).AggregateConfiguration.UseServerCapabilitiesDefaults = true;
                }

                // The results are later counted and indexed by position, and each one carries the
                // item (BrowsePath) and its list of Updates.
                var results = server.HistoryRead(selecteditems, details);

                // A null result is reported as an informational message through SendMessage, and
                // the handler ends without writing or showing anything.
                if (results == null)
                {
                    var rrinfo = new ResourceInfo("N/A", "N/A");
                    rrinfo.Source = "General";
                    rrinfo.Date = DateTime.Now;
                    rrinfo.ErrorCode = 0;
                    rrinfo.MessageLevel = ResourceInfo.Level.Information;
                    rrinfo.Description = string.Format("The history call failed to return any results.");
                    SendMessage(rrinfo);
                    return;
                }


                // Automatically show window with data upon receiving data (without needing to select anything)
                if (hda.ToWindow)
                {
                    if (results != null)
                    {
                        if (results.Count > 0)
                        {
                            // Each result opens its own window, so reading five items opens five
                            // windows.
                            foreach (var result in results)
                            {
                                ShowHDAWindowResults(result);
                            }
                        }
                    }
                }
                //If a user requested a file
                else if (hda.ToCSV)
                {
                    // The folder is created again here because this branch may run without the
                    // earlier pre-check path having created it.
                    Directory.CreateDirectory(hda.sFilePath);
                    int counter = 0;
                    string serverpath;
                    if (hda.bOnePerItem)
                    {
                        // Per-item export writes one file for each result returned by the server,
                        // not for each selected item.
                        foreach (var result in results)
                        {
                            // Default to Browse path in case the alias is for some reason is not available in server items
                            var filename = result.Item.BrowsePath;
                            try
                            {
                                // Maps the result back to a selected item by BrowsePath to use its
                                // Alias as the file name; if several selected items share a path,
                                // the last one wins.
                                foreach (var item in selecteditems)
                                {
                                    if (item.BrowsePath == result.Item.BrowsePath)
                                    {
                                        filename = item.Alias;
                                    }

                                }
                                if (hda.bDesktop)
                                {
                                    var docPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                    serverpath = docPath + "\\" + filename + ".csv";
                                }
                                else
                                {
                                    serverpath = hda.sFilePath + "\\" + filename + ".csv";
                                }
                                // FileMode.Create overwrites an existing file, which the user
                                // agreed to earlier; FileShare.Read lets other programs read the
                                // file while it is being written.
                                using (StreamWriter writer = new StreamWriter(new FileStream(serverpath, FileMode.Create, FileAccess.Write, FileShare.Read)))
                                {
                                    // Header - name, value, timestamp, quality
                                    writer.WriteLine("Name,Value,Timestamp,Quality");
                                    // Records
                                    foreach (var sample in result.Updates)
                                    {
                                        // A null value is written as the literal text "null" so
                                        // the row keeps its four columns.
                                        if (sample.Value != null)
                                        {
                                            var line = result.Item.BrowsePath + "," + sample.Value.ToString() + "," + sample.SourceTimeStamp.ToString("yyyy-MM-ddTHH:mm:ss.fff") + "," + sample.Quality.ToString();
                                            writer.WriteLine(line);
                                        }
                                        else
                                        {
                                            var line = result.Item.BrowsePath + ",null," + sample.SourceTimeStamp.ToString("yyyy-MM-ddTHH:mm:ss.fff") + "," + sample.Quality.ToString();
                                            writer.WriteLine(line);
                                        }
                                    }
                                }
                            }
                            catch (IOException)
                            {
                                // Opening a file that another program holds locked throws
                                // IOException; the message is shown and the loop goes on with the
                                // next result.
                                MessageBox.Show("The file is already in use, please change the filename or close the open file.", "Error", MessageBoxButtons.OK);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK);
                            }
                            counter += 1;
                        }
                    }
                    else
                    {
                        // Single-file export puts every item side by side: each result gets a
                        // block of four columns followed by an empty separator column.
                        var filename = hda.sFileName;
                        if (hda.bDesktop)
                        {
                            var docPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                            serverpath = docPath + "\\" + filename;
                        }
                        else
                        {
                            serverpath = hda.sFilePath + "\\" + filename;
                        }
                        try
                        {
                        using (StreamWriter writer = new StreamWriter(new FileStream(serverpath, FileMode.Create, FileAccess.Write, FileShare.Read)))
                        {
                            // The number of data rows equals the largest update count among all
                            // results.
                            var longestupdatescount = 0;
                            var numberofresults = results.Count();
                            foreach (var r in results)
                            {
                                if (r.Updates.Count > longestupdatescount) longestupdatescount = r.Updates.Count;
                            }
                            // Header - name, value, timestamp, quality
                            var header = "";
                            // The header repeats once per result. With two results it is
                            // "Name,Value,Timestamp,Quality,,Name,Value,Timestamp,Quality,,".
                            for (int n = 0; n < numberofresults; n++)
                            {
                                header = header + "Name,Value,Timestamp,Quality,,";
                            }
                            writer.WriteLine(header);

                            // Records
                            int j = 0;
                            // Row j holds the j-th update of every result. If item A has 3 updates
                            // and item B has 1, rows 2 and 3 fill B's block with ",,,,," so A's
                            // columns stay aligned.
                            while (j < longestupdatescount)
                            {
                                // Errors are caught per row, so a failing row shows a message and
                                // the following rows are still written.
                                try
                                {
                                    var line = "";
                                    for (int i = 0; i < numberofresults; i++)
                                    {
                                        if (results[i].Updates.Count > j)
                                        {
                                            if (results[i].Updates[j].Value != null)
                                            {
                                                // In this layout timestamps use
                                                // SourceTimeStamp.ToString() with no format string,
                                                // which follows the current culture, while the
                                                // per-item and temporary files use the fixed format.
                                                line = line + results[i].Item.BrowsePath + "," + results[i].Updates[j].Value.ToString() + "," + results[i].Updates[j].SourceTimeStamp.ToString() + "," + results[i].Updates[j].Quality.ToString() + ",,";
                                            }
                                            else
                                            {
                                                line = line + results[i].Item.BrowsePath + ",null," + results[i].Updates[j].SourceTimeStamp.ToString() + "," + results[i].Updates[j].Quality.ToString() + ",,";
                                            }
                                        }
                                        else
                                            line += ",,,,,";
                                    }
                                    writer.WriteLine(line);
                                }
                                catch (IOException)
                                {
                                    MessageBox.Show("The file is already in use, please change the filename or close the open file.", "Error", MessageBoxButtons.OK);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK);
                                }
                                counter += 1;

                                j++;
                            }
                        }
                        }
                        catch (IOException)
                        {
                            // This outer catch handles an IOException thrown when the file is
                            // opened, before any row is written.
                            MessageBox.Show("The file is already in use, please change the filename or close the open file.", "Error", MessageBoxButtons.OK);
                        }

                    }
                }
                //If a user requested Excel
                else if (hda.ToExcel)
                {


                    //Open a csv file and give the data to Excel to open
                    string pathToOpen;

                    bool fExcel = true;

                    // The temporary export file lives in the process's current working directory,
                    // not in the folder chosen in the dialog.
                    pathToOpen = Directory.GetCurrentDirectory() + "\\OPCExpertTemp.csv";

                    bool fConnLoop = false;

                    // If the base name is taken, the ".csv" suffix (4 characters) is removed and
                    // numbers are tried from 1 upward. For example, if OPCExpertTemp.csv and
                    // OPCExpertTemp1.csv both exist, the file becomes OPCExpertTemp2.csv.
                    if (File.Exists(pathToOpen))
                    {
                        var attempt = pathToOpen;
                        attempt = attempt.Remove(attempt.Length - 4, 4);
                        var l = true;

                        var inc = 1;
                        while (l)
                        {
                            if (!File.Exists(attempt + inc.ToString() + ".csv"))
                            {
                                attempt = attempt + inc.ToString() + ".csv";
                                pathToOpen = attempt;

                                l = false;
                            }
                            inc++;
                        }
                    }

                    // Writes the same side-by-side layout as the single-file CSV export, but with
                    // the fixed timestamp format.
                    using (StreamWriter writer = new StreamWriter(new FileStream(pathToOpen, FileMode.Create, FileAccess.Write, FileShare.Read)))
                    {

                        var longestupdatescount = 0;
                        var numberofresults = results.Count();
                        // Find longest items, we will use that to figure out how many rows to write in excel file
                        foreach (var r in results)
                        {
                            if (r.Updates.Count > longestupdatescount) longestupdatescount = r.Updates.Count;
                        }
                        // Header - name, value, timestamp, quality
                        var header = "";
                        for (int n = 0; n < numberofresults; n++)
                        {
                            header = header + "Name,Value,Timestamp,Quality,,";
                        }
                        writer.WriteLine(header);

                        // Records
                        int j = 0;
                        while (j < longestupdatescount)
                        {
                            try
                            {
                                var line = "";
                                for (int i = 0; i < numberofresults; i++)
                                {
                                    if (results[i].Updates.Count > j)
                                    {
                                        if (results[i].Updates[j].Value != null)
                                        {
                                            line = line + results[i].Item.BrowsePath + "," + results[i].Updates[j].Value.ToString() + "," + results[i].Updates[j].SourceTimeStamp.ToString("yyyy-MM-ddTHH:mm:ss.fff") + "," + results[i].Updates[j].Quality.ToString() + ",,";
                                        }
                                        else
                                        {
                                            line = line + results[i].Item.BrowsePath + ",null," + results[i].Updates[j].SourceTimeStamp.ToString("yyyy-MM-ddTHH:mm:ss.fff") + "," + results[i].Updates[j].Quality.ToString() + ",,";
                                        }
                                    }
                                    else
                                        line += ",,,,,";
                                }
                                writer.WriteLine(line);
                            }
                            catch (IOException)
                            {
                                MessageBox.Show("The file is already in use, please change the filename or close the open file.", "Error", MessageBoxButtons.OK);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK);
                            }

                            j++;
                        }
                    }
                    if (fExcel)
                    {
                        // The finished file is started with Process.Start once the writer has been
                        // disposed and the file closed.
                        Process.Start(pathToOpen);
                    }
                }
                else
                {

                }
            }
        }

        /// <summary>
        /// Opens a modeless window for one result; Values must be set before DisplayValues, which
        /// runs after the window is shown.
        /// </summary>
        private void ShowHDAWindowResults(HistoricalValues results)
        {
            Expert_Server_Configuration.Modals.HDAToWindow HDA = new Expert_Server_Configuration.Modals.HDAToWindow();
            HDA.Values = results;
            HDA.Show();
            HDA.DisplayValues();
        }

        #endregion

        #region VirtualBridgeDragandDrop

        /// <summary>
        /// Handle the starting of a drag from the server items list.
        /// </summary>
        private void lv_VirtualBridge_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // The sender is the ListView the drag started from; it must be a ListView for
            // DoDragDrop to be called.
            var lb = sender as ListView;
            var data = new DataObject();
            var items = GetSelectedItems();
            //remove the calculations, cannot bridge those
            items.RemoveAll(v => v is EVirtualItem);

            // A drag starts only if at least one bridgeable item remains. The data is stored under
            // the string name of List<EItem>, so a drop target must ask for that same key.
            if (items.Count() > 0)
            {
                data.SetData(typeof(List<EItem>).ToString(), items);
                DragDropEffects result = lb.DoDragDrop(data, DragDropEffects.Copy);
            }
        }

        private void lv_VirtualBridge_DragEnter(object sender, DragEventArgs e)
        {
            // Allows a drop only on a Bridge server tab, and only when the dragged TreeNode's Tag
            // is an EItem resource; in every other case the effect is None, so no drop is
            // delivered.
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false) && ServerType == ServerType.Bridge && ((e.Data.GetData(typeof(TreeNode)) as TreeNode)?.Tag as Resource is EItem))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else e.Effect = DragDropEffects.None;

        }

        private void lv_VirtualBridge_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void lv_VirtualBridge_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// Builds a bridge from a dropped tree item: it finds the archive or publisher servers
        /// already in use, lets the user choose one if needed, creates a matching destination item
        /// there, and wraps source and destination in a new EVirtualItem.
        /// </summary>
        private void lv_VirtualBridge_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                var node = new TreeNode();
                try
                {
                    // If GetData throws, node stays the blank TreeNode created above; its Tag is
                    // then null, the EItem test fails and nothing is added.
                    node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                }
                catch (Exception )
                {
                }
                var resource = (Resource)node.Tag;

                var itemstoadd = new List<EItem>();
                if (resource is EItem res)
                {
                    // Servers are collected from existing CSV, SQL and MQTT items and keyed by
                    // UserFriendlyName, so two servers with the same display name count as one.
                    var servers = new Dictionary<string, EServer>();
                    foreach (var item in ServerCreator.GetOriginalItems())
                    {
                        if (item is CSVItem || item is SQLItem || item is MqttItem)
                        {
                            if (!servers.ContainsKey(item.Server.UserFriendlyName)) servers.Add(item.Server.UserFriendlyName, item.Server);
                        }
                    }
                    EServer server = null;
                    // With more than one server the user picks one, and cancelling ends the drop.
                    // With exactly one, that server is used; with none, server is null, no
                    // destination is created and the drop ends at the null check below.
                    if (servers.Count > 1)
                    {
                        var serverlist = new List<Resource>(servers.Values.Cast<Resource>());
                        var selection = new Expert_Server_Configuration.Modals.GenericItemSelector(serverlist);
                        if (selection.ShowDialog() != DialogResult.OK)  return;
                        server = selection.Selection as EServer;
                    }
                    else server = servers.Values.FirstOrDefault();

                    var original = res as EItem;
                    EItem destination = null;
                    // The destination name joins the source computer's browse path, the server
                    // ProgID and the item identifier with dots.
                    var name = original.Server.Computer.BrowsePath + "." + original.Server.ProgID + "." + original.GetItemIdentifier();
                    // The destination Alias copies the source Alias, or the source
                    // UserFriendlyName when the Alias is null; the SQL variant also writes into
                    // the server's TableName.
                    if (server is SQLArchiveServer)
                        destination = new SQLItem(server, original.UserFriendlyName, name, (server as SQLArchiveServer).TableName, new ItemProperties()) { Alias = original.Alias!=null? original.Alias:original.UserFriendlyName };
                    else if (server is CSVSArchiveServer)
                        destination = new CSVItem(server, original.UserFriendlyName, name, new ItemProperties()) { Alias = original.Alias != null ? original.Alias : original.UserFriendlyName };
                    else if (server is MqttServerPublisher)
                    {
                        // The MQTT item keeps the source item's data type and receives the source
                        // item itself, in addition to the name.
                        var mqttitem = new MqttItem(server, name, new ItemProperties(){DataType = original.Properties.DataType},original);
                        mqttitem.Alias = original.Alias != null ? original.Alias : original.UserFriendlyName;
                        destination = mqttitem;
                    }
                    if (destination == null) return;
                    // For example, source "Tag1" with alias "T1" bridging to a destination "Tag1"
                    // with alias "T1" gives "Tag1(T1) bridging to Tag1(T1)".
                    var calcname = original.UserFriendlyName + "(" + original.Alias + ") bridging to " + destination.UserFriendlyName + "(" + destination.Alias + ")";
                    // The bridge is a virtual item on VirtualServer with the source as its only
                    // input, the destination's data type and no expression.
                    var calc = new EVirtualItem(VirtualServer, new List<Resource> { original } , calcname, destination.Properties.DataType, null, null, destination, false, false);
                    this.AddItems(new List<EVirtualItem>() { calc });
                }

            }
        }
        #endregion

        #region TriggerClicks
        /// <summary>
        /// Adds a trigger to the first selected item; with no selection nothing happens.
        /// QualityTrigger is the only trigger type offered, and the actions come from
        /// GetSupportedActions.
        /// </summary>
        private void addTriggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = this.GetSelectedItems();
            var item = selecteditems.FirstOrDefault();
            //haven't selected anything
            if (item == null) return;
            var actions = new List<Resources.Action>();
            var existingtriggers = new List<Trigger>();
            existingtriggers.Add(new QualityTrigger());

            actions.AddRange(GetSupportedActions());
            var configurewatchdogs = new Modals.TriggerForm(item, new EmailSettingsConfiguration(), new List<Resource>(), existingtriggers, actions);

            if (configurewatchdogs.ShowDialog() == DialogResult.OK)
            {
                // While connected, changes are not applied: the user only sees the steps to stop
                // the server, change the trigger, publish and restart.
                if (ServerManager.Connected==true)
                {
                    DialogResult result1 = System.Windows.Forms.MessageBox.Show("Do the following to add or edit triggers:" +
                        Environment.NewLine + "- Stop OPC Expert Archive Server" + Environment.NewLine + "- Add (or edit) the trigger" + Environment.NewLine + "- Publish changes" + Environment.NewLine + "- Start OPC Expert Archive Server",
                        "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                }
                else
                {
                    // When offline, the selected item and every item in m_virtualItemList are
                    // paused and sent to ServerCreator in one UpdateItems call; updaterecieved
                    // then marks that an update was made.
                    var changeditems = new List<EVirtualItem>() { item as EVirtualItem };
                    foreach (var virtualitem in m_virtualItemList)
                    {
                        (virtualitem as EVirtualItem).SetPaused(true);
                        changeditems.Add(virtualitem as EVirtualItem);
                    }
                    ServerCreator.UpdateItems(changeditems);
                    updaterecieved = true;
                }
            }
        }

        /// <summary>
        /// Builds a new action list on each call, so callers may change it freely. Bridge servers
        /// get archive and synchronize actions, UA servers get ExpertAction, and every server type
        /// also gets a sound action and an email action; Bridge gives 4 actions, UA 3 and other
        /// types 2.
        /// </summary>
        private List<Resources.Action> GetSupportedActions()
        {
            var actions = new List<Resources.Action>();
            if (ServerType == ServerType.Bridge)
            {
                actions.Add(new ArchiveAction());
                actions.Add(new SynchronizeAction());

            }
            else if (ServerType == ServerType.UA) actions.Add(new ExpertAction());

                // The sound action plays the OhOh resource for a bad state and the Yay resource
                // for a good state.
                Sounds sounds = new Sounds();
            sounds.Bad = Properties.Resources.OhOh;
            sounds.Good = Properties.Resources.Yay;
            actions.Add(new PlaySoundAction(sounds));
            actions.Add(new EmailAction());
            return actions;
        }

        /// <summary>
        /// UA items get only the instruction message. Any other item has its watchdog deleted and
        /// is pushed to ServerCreator as an EVirtualItem, and updaterecieved is set.
        /// </summary>
        private void removeTriggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = this.GetSelectedItems();
            // Uses the first selected item.
            var item = selecteditems.FirstOrDefault();
            if (item == null) return;
            if (item is UAItem)
            {
                DialogResult result1 = System.Windows.Forms.MessageBox.Show("Do the following to add or edit triggers:" +
                    Environment.NewLine + "- Stop OPC Expert Archive Server" + Environment.NewLine + "- Add (or edit) the trigger" + Environment.NewLine + "- Publish changes" + Environment.NewLine + "- Start OPC Expert Arcjhive Server",
                    "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                item.Watchdog.Delete();
                this.ServerCreator.UpdateItems(new List<EVirtualItem>() { item as EVirtualItem });
                updaterecieved = true;
            }
        }

        /// <summary>
        /// Edits the first selected item's trigger. UA items get only the instruction message; an
        /// item whose watchdog is not yet configured goes through the add flow instead.
        /// </summary>
        private void editTriggerToolStripMenuItem_Click(object sender, EventArgs e)
        {

            var selecteditems = this.GetSelectedItems();
            var item = selecteditems.FirstOrDefault();
            if (item == null) return;
            if (item is UAItem)
            {
                DialogResult result1 = System.Windows.Forms.MessageBox.Show("Do the following to add or edit triggers:" +
                    Environment.NewLine + "- Stop OPC Expert Archive Server" + Environment.NewLine + "- Add (or edit) the trigger" + Environment.NewLine + "- Publish changes" + Environment.NewLine + "- Start OPC Expert Arcjhive Server",
                    "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                if (item.Watchdog.Configured)
                {
                    var serveractions = GetSupportedActions();
                    // Replaces each supported action with the item's existing action of the same
                    // type, so its saved settings are kept. For a Bridge server with an existing
                    // configured email action, the list becomes archive, synchronize, sound, then
                    // that existing email action at the end. Existing actions of types the server
                    // does not support are left out.
                    foreach (var existingaction in item.Watchdog.Actions)
                    {
                            if (serveractions.RemoveAll(a => a.GetType() == existingaction.GetType()) > 0)
                                serveractions.Add(existingaction);
                    }
                    var configurewatchdogs = new Modals.TriggerForm(item, serveractions, new EmailSettingsConfiguration());

                    if (configurewatchdogs.ShowDialog() == DialogResult.OK)
                    {

                        // While connected, confirming the dialog applies nothing to ServerCreator.
                        if (ServerManager.Connected == true)
                        {


                        }
                        else
                        {
                            // Offline, only the edited item is sent to ServerCreator; unlike the
                            // add and remove paths, updaterecieved is not set here.
                            this.ServerCreator.UpdateItems(new List<EVirtualItem>() { item as EVirtualItem });
                        }
                    }
                }
                else
                {
                    // Reuses the add handler with the same sender and arguments, so the add flow
                    // again takes the first selected item.
                    addTriggerToolStripMenuItem_Click(sender, e);
                }
            }
        }
        
        #endregion

        #region Calculations

        /// <summary>
        /// Creates a calculation item. While connected only the instruction message is shown;
        /// offline, the user picks inputs and an expression, and the result is written to a
        /// destination item on the current archive server.
        /// </summary>
        private void createCalculationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.ServerManager.Connected == true)
            {
                DialogResult result1 = System.Windows.Forms.MessageBox.Show("Do the following to add or edit calculations:" +
                    Environment.NewLine + "- Stop OPC Expert Archive Server" + Environment.NewLine + "- Create a calculation" + Environment.NewLine + "- Start OPC Expert Archive Server",
                    "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                // Offers all original items except CSV and SQL items as calculation inputs.
                var upstreamsqlitems = this.ServerCreator.GetOriginalItems().Where(i => !(i is CSVItem) && !(i is SQLItem));
                VirtualItemProperties file = new VirtualItemProperties(null, null, upstreamsqlitems.Cast<Resource>().ToList(), 1000, true);

                file.StartPosition = FormStartPosition.CenterParent;
                // The form opens with a sample boolean expression compared on the seconds field of
                // the time, with a matching bool data type.
                file.ItemName = "Custom File Formula";
                file.Expression = "Time(\"ss\") >= \"30\" && Time(\"ss\") < \"59\"";
                file.DataType = typeof(bool);

                if (file.ShowDialog() == DialogResult.OK)
                {

                    // The destination server is the one used by the first existing virtual item;
                    // if there is none, dservers is null and CreateDestinationItem returns null.
                    var dservers = this.ServerCreator.GetVirtualItems().FirstOrDefault()?.DestinationItem?.Server;

                    var newcalc = new EVirtualItem(VirtualServer, file.ListToCreate, file.ItemName, file.DataType,
                        file.Expression, null,null,true,false);
                    var destinationitem = CreateDestinationItem(dservers, newcalc);
                    newcalc.DestinationItem = destinationitem;
                    // When bBridgewithoutCalculator is set on the new item, its ItemType becomes
                    // BridgeWithCalculation.
                    if (newcalc.bBridgewithoutCalculator) newcalc.ItemType = EVirtualItem.ExpressionType.BridgeWithCalculation;
                    newcalc.Properties.UpdateRate = file.UpdateRate;
                    newcalc.SetEnabled(true);
                    // The new calculation is enabled but starts paused, then it is registered with
                    // ServerCreator and added to the list view.
                    newcalc.SetPaused(true);
                    this.ServerCreator.AddItems(new List<EVirtualItem>() {newcalc});
                    AddListViewItems(new List<Resources.EItem>() { newcalc });
                
                }
            }
        }

        /// <summary>
        /// Creates the destination item for a calculation on a CSV or SQL archive server and
        /// returns null for any other server type, including null. The item name joins the
        /// calculation's original name and its original expression, and its Alias falls back to the
        /// UserFriendlyName.
        /// </summary>
        private EItem CreateDestinationItem(EServer archiveserver, EVirtualItem calculationitem)
        {
            var sqlname = calculationitem.GetOriginalName;
            sqlname += calculationitem.OriginalExpression;
            EItem cdserver = null;
            if (archiveserver is CSVSArchiveServer)
            {
                var item = new CSVItem(archiveserver, calculationitem.UserFriendlyName, sqlname, new ItemProperties(){DataType=calculationitem.Properties.DataType});
                item.Alias = calculationitem.Alias == null ? calculationitem.UserFriendlyName : calculationitem.Alias;
                cdserver = item;
            }
            else if (archiveserver is SQLArchiveServer)
            {
                // SQL destinations are named after GetOriginalName rather than the display name
                // and are written into the server's TableName.
                var item = new SQLItem(archiveserver, calculationitem.GetOriginalName, sqlname, (archiveserver as SQLArchiveServer).TableName, new ItemProperties(){DataType=calculationitem.Properties.DataType});
                item.Alias = calculationitem.Alias == null ? calculationitem.UserFriendlyName : calculationitem.Alias;
                cdserver = item;
                (cdserver as SQLItem).Settings = new SQLItem.SQLItemSettings();
                // The new SQL item takes its settings from the first item already on that archive
                // server, so its settings match the server's existing items.
                SQLItem sqlserveritem = archiveserver.Items.Values.FirstOrDefault() as SQLItem;
                (cdserver as SQLItem).UpdateSettings(sqlserveritem.Settings);
            }

            return cdserver;
        }

        #endregion
    }
}
