using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using Resources;
using Opc.Ua;
using CommonInterfaces;

namespace UAForwardTab
{
    public partial class UAForwardTab : UserControl
    {

        #region ReadHistoryClicks

        private void readHistoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            var hda = new Expert_Server_Configuration.Modals.ExportHistoricalData(selecteditems);

            if (hda.ShowDialog() == DialogResult.OK)
            {
                if (hda.ToCSV)
                {
                    // The folder is created even when the export goes to the desktop.
                    // CreateDirectory does nothing if the folder already exists.
                    Directory.CreateDirectory(hda.sFilePath);
                    int counter = 0;
                    string serverpath;

                    if (hda.bOnePerItem)
                    {
                        try
                        {
                            // Check for duplicates and get user consent to overwrite the file
                            var itemstoremove = new List<EItem>();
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

                                // Only asks for consent here. The file itself is written after the
                                // history read, one file per item, named by its alias.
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

                            // Declined items are removed after the loop, because a list cannot be
                            // changed while foreach is walking it.
                            foreach (var itemtoremove in itemstoremove)
                            {
                                selecteditems.Remove(itemtoremove);
                            }

                            // If the user declined every overwrite, nothing is read from the
                            // server.
                            if (selecteditems.Count() == 0)
                            {
                                return;
                            }
                        }
                        catch (Exception edd)
                        {
                            MessageBox.Show(edd.Message, "Error", MessageBoxButtons.OK);
                        }
                    }
                    else
                    {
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
                        // If the user cancels the overwrite for the single combined file, the
                        // whole export is abandoned before any history is read.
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

                DateTime start = new DateTime();
                DateTime end = new DateTime();

                if (hda.bFromNow)
                {
                    // The date comes from one picker and the time of day from another. The kind is
                    // Unspecified, so ToUniversalTime below treats the value as local time.
                    start = new DateTime(hda.dFromDate.Year, hda.dFromDate.Month, hda.dFromDate.Day, hda.dFromDateTime.Hour, hda.dFromDateTime.Minute,
                                        hda.dFromDateTime.Second, hda.dFromDateTime.Millisecond, DateTimeKind.Unspecified);
                }
                else if (hda.bFromTime)
                {
                    // Index 0 to 5 means seconds, minutes, hours, days, months or years back from
                    // now. Any other index leaves start at DateTime's default minimum value.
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
                    // With neither a fixed nor a relative start, the range reaches 30 years back,
                    // which in practice means all stored history.
                    start = DateTime.Now.AddYears(-30);
                }
                //current or pick time
                if (hda.bToNow)
                {
                    end = DateTime.Now;
                }
                else
                {
                    end = new DateTime(hda.dToDate.Year, hda.dToDate.Month, hda.dToDate.Day, hda.dToDateTime.Hour, hda.dToDateTime.Minute,
                                        hda.dToDateTime.Second, hda.dToDateTime.Millisecond, DateTimeKind.Unspecified);
                }

                UAServer server = ServerManager.Server;
                // Read the history of the selected items 

                Opc.Ua.HistoryReadDetails details;
                if (hda.bRawData == true)
                {
                    // Raw history read: NumValuesPerNode 0 means no limit per node in OPC UA, and
                    // ReturnBounds false leaves out bounding values outside the time range.
                    details = new ReadRawModifiedDetails();
                    (details as ReadRawModifiedDetails).ReturnBounds = false;
                    (details as ReadRawModifiedDetails).IsReadModified = false;
                    (details as ReadRawModifiedDetails).StartTime = start.ToUniversalTime();
                    (details as ReadRawModifiedDetails).EndTime = end.ToUniversalTime();
                    (details as ReadRawModifiedDetails).NumValuesPerNode = 0;
                }
                else
                {
                    // Processed read: the server computes the chosen aggregate over each
                    // ProcessingInterval (iPeriodicNumber) between start and end.
                    details = new ReadProcessedDetails();
                    (details as ReadProcessedDetails).StartTime = start.ToUniversalTime();
                    (details as ReadProcessedDetails).EndTime = end.ToUniversalTime();
                    (details as ReadProcessedDetails).ProcessingInterval = hda.iPeriodicNumber;
                    (details as ReadProcessedDetails).AggregateConfiguration.UseSlopedExtrapolation = hda.UseSlopedExtrapolation;
                    // The aggregate comes from the calculation picked in the dialog, which must be
                    // an INode whose NodeId names the aggregate function.
                    var node = hda.CalculationsChoice as INode;
                    (details as ReadProcessedDetails).AggregateType.Add((NodeId)node.NodeId);
                    (details as ReadProcessedDetails).AggregateConfiguration.UseServerCapabilitiesDefaults = true;
                }

                // Reads history for all selected items in one call and returns one result per
                // item, each holding its list of updates.
                var results = server.HistoryRead(selecteditems, details);

                // A null result is reported as an info message and ends the export, so no window
                // or file is produced.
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
                            foreach (var result in results)
                            {
                                // Opens a separate window for each item's history.
                                ShowHDAWindowResults(result);
                            }
                        }
                    }
                }
                //If a user requested a file
                else if (hda.ToCSV)
                {
                    Directory.CreateDirectory(hda.sFilePath);
                    int counter = 0;
                    string serverpath;
                    if (hda.bOnePerItem)
                    {
                        foreach (var result in results)
                        {
                            // Default to Browse path in case the alias is for some reason is not available in server items
                            var filename = result.Item.BrowsePath;
                            try
                            {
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
                                // FileMode.Create truncates an existing file, which the user
                                // already agreed to. FileShare.Read still lets other programs read
                                // it while it is written.
                                using (StreamWriter writer = new StreamWriter(new FileStream(serverpath, FileMode.Create, FileAccess.Write, FileShare.Read)))
                                {
                                    // Header - name, value, timestamp, quality
                                    writer.WriteLine("Name,Value,Timestamp,Quality");
                                    // Records
                                    foreach (var sample in result.Updates)
                                    {
                                        // A missing value is written as the literal text null so
                                        // the column count stays the same.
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
                                // An IOException on one item's file is reported and the loop moves
                                // on to the next item.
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
                        // The combined file puts every item side by side in one sheet. The row
                        // count comes from the item with the most updates.
                        using (StreamWriter writer = new StreamWriter(new FileStream(serverpath, FileMode.Create, FileAccess.Write, FileShare.Read)))
                        {
                            var longestupdatescount = 0;
                            var numberofresults = results.Count();
                            foreach (var r in results)
                            {
                                if (r.Updates.Count > longestupdatescount) longestupdatescount = r.Updates.Count;
                            }
                            // Header - name, value, timestamp, quality
                            var header = "";
                            // Header repeats the four column names plus a blank separator once per
                            // result, so it lines up with the five-column blocks in each row.
                            for (int n = 0; n < numberofresults; n++)
                            {
                                header = header + "Name,Value,Timestamp,Quality,,";
                            }
                            writer.WriteLine(header);

                            // Records
                            int j = 0;
                            // Builds one row per sample index across all results. Each result
                            // takes five columns: four fields and an empty separator. With results
                            // of 3 and 5 updates, 5 rows are written, and rows 4 and 5 start with
                            // ",,,,," where the first result has run out.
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
                                                // The timestamp here uses the current culture's
                                                // default DateTime format, not the fixed
                                                // yyyy-MM-ddTHH:mm:ss.fff pattern used for the
                                                // per-item files and the spreadsheet export.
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
                }
                //If a user requested Excel
                else if (hda.ToExcel)
                {


                    //Open a csv file and give the data to Excel to open
                    string pathToOpen;

                    bool fExcel = true;

                    pathToOpen = Directory.GetCurrentDirectory() + "\\OPCExpertTemp.csv";

                    bool fConnLoop = false;

                    // Never overwrites an earlier temp file. If OPCExpertTemp.csv exists, it tries
                    // OPCExpertTemp1.csv, OPCExpertTemp2.csv and so on, and takes the first free
                    // name.
                    if (File.Exists(pathToOpen))
                    {
                        var attempt = pathToOpen;
                        // Strips the trailing ".csv" (4 characters) so the counter goes in before
                        // the extension.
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

                    using (StreamWriter writer = new StreamWriter(new FileStream(pathToOpen, FileMode.Create, FileAccess.Write, FileShare.Read)))
                    {

                        // Same layout as the combined CSV export, but with the fixed timestamp
                        // format.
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
                        // Opens the CSV with whatever program the shell associates with .csv
                        // files, which is normally the spreadsheet application.
                        Process.Start(pathToOpen);
                    }
                }
                else
                {

                }
            }
        }

        /// <summary>
        /// Each window gets its values before DisplayValues runs, and it is shown modeless so
        /// several can stay open.
        /// </summary>
        private void ShowHDAWindowResults(HistoricalValues results)
        {
            Expert_Server_Configuration.Modals.HDAToWindow HDA = new Expert_Server_Configuration.Modals.HDAToWindow();
            HDA.Values = results;
            HDA.Show();
            HDA.DisplayValues();
        }

        #endregion
    }
}
