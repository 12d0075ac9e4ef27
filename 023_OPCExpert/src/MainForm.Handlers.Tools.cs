/*
 * Menu-driven test and maintenance tools for the main form: a REST POST probe against a local
 * endpoint, a bulk subscription test that spreads items over several subscriptions in batches, an
 * MQTT publisher definition exported to XML, a service install trial, and the UA
 * alarms-and-conditions context actions. The condition actions share one helper that finds the UA
 * server's tab and its message list view, and each then calls a server method on the selected
 * condition. Most handlers write exceptions to the trace log instead of showing them. Progress
 * text from worker code is marshalled to the UI thread before it reaches the progress dialog.
 */
using CommonInterfaces;
using CommonInterfaces.Modals;
using Debugging;
using ExpertModals;
using Expert_Server_Configuration;
using Nevron.Chart.WinForm;
using Newtonsoft.Json;
using Opc.Ua;
using OPCExpert.Modals;
using Resources;
using Resources.InterProcess_Resources;
using Resources.ServiceInstallationHelpers;
using Snapshot;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Security.Policy;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace OPCExpert
{
	public partial class MainForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The try also wraps base.Dispose, so any exception raised during disposal is
            // swallowed and never reaches the caller.
            try
            {
                // components is released only on the Dispose() path, where disposing is true, and
                // not from a finalizer.
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                base.Dispose(disposing);
            }
            catch(Exception)
            {

            }
        }

        #region // RestApiTests
        /// <summary>
        /// Posts to a fixed localhost port. With items selected, their JSON form is sent; with
        /// none, a one-element list holding a two-key dictionary is sent instead. The response text
        /// is logged either way.
        /// </summary>
        private void restAPIPOSTTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The WebClient is created and disposed here, but both requests go through the
                // static RestWebClient helper.
                using (WebClient client = new WebClient())
                {
                    var url = "http://localhost:57080";

                    var selecteditems = GetSelectedItems();
                    if (selecteditems.Any())
                    {
                        // The selected items are converted to the JSON layout before posting. The
                        // result is parsed back into JFenvovo so it is posted as an object rather
                        // than as a raw string.
                        var kwJson = RestApiServer.GetFenvovoJson(selecteditems);
                        var response1 = RestWebClient.PostRequestStatic(url, kwJson.JsonParse<JFenvovo>(), "application/json");
                        LogTrace.WriteImportantInfo($"{response1}");
                    }
                    else
                    {
                        // Sample body for the case with no selection: one dictionary whose keys
                        // and values are fixed strings.
                        var QueryTest = new List<Dictionary<string, object>>();

                        var dict = new Dictionary<string, object>();
                        dict["id"] = "test;";
                        dict["dsdsdid"] = "test;";
                        QueryTest.Add(dict);

                        var response2 = RestWebClient.PostRequestStatic(url, QueryTest.JsonParse<List<Dictionary<string, object>>>(), "application/json");

                        LogTrace.WriteImportantInfo($"{response2}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the user sees no message.
                LogTrace.WriteError(ex);
                return;
            }
        }
        #endregion

        #region // Item Tests Methods

        /// <summary>
        /// Sets the progress dialog's label from any thread. Off the UI thread, it re-invokes
        /// itself through tvLeftTree with the same arguments. The tree view serves only as the
        /// marshalling target. Invoke blocks until the label is set.
        /// </summary>
        private void displaymessage(string sMessage, CommonInterfaces.Modals.CustomProgressBar ProgressDisplay)
        {
            if (tvLeftTree.InvokeRequired)
            {
                
                delvoidstringCustomProgressBar d = new delvoidstringCustomProgressBar(displaymessage);
                tvLeftTree.Invoke(d, new object[] { sMessage, ProgressDisplay });
            }
            else
                ProgressDisplay.SetLabel(sMessage);
        }
        /// <summary>
        /// Creates iSubCount subscriptions and fills each with items taken in list order, in
        /// batches of iItemsPerAdd, pausing iThreadSleep ms after each batch. Every subscription
        /// and read goes through _Items[0].Server. Example: 2 subscriptions, 10 per subscription, 4
        /// per add gives iSubCalls 2. Only items 0–7 and 10–17 are added; items 8–9 and 18–19 are
        /// skipped.
        /// </summary>
        private void DoWorkCustomSubscribeToItems(List<EItem> _Items, int iSubCount, int iItemsPerSub, int iItemsPerAdd, CommonInterfaces.Modals.CustomProgressBar ProgressDisplay, bool bReadAfterEachAdd, bool bReadAllItems, int iThreadSleep)
        {
            try
            {
                displaymessage("Connecting to Server", ProgressDisplay);

                // Fixed pauses keep each status message on screen long enough to read.
                System.Threading.Thread.Sleep(1000);

                int iTotalItems = iSubCount * iItemsPerSub;

                // This is integer division, so any remainder of a subscription's share is dropped.
                // A zero iItemsPerAdd throws DivideByZeroException, which the catch below handles.
                // If iItemsPerAdd exceeds iItemsPerSub, the subscriptions are created with no
                // items.
                int iSubCalls = iItemsPerSub / iItemsPerAdd;

                if (_Items.Count() < iTotalItems)
                {
                    displaymessage("Not enough items. Stopping...", ProgressDisplay);

                    System.Threading.Thread.Sleep(3000);

                    // The finally block runs after this return as well.
                    ProgressDisplay.Close();
                    return;

                }

                displaymessage("Creating Subscriptions", ProgressDisplay);

                System.Threading.Thread.Sleep(1000);

                List<EItem> All = new List<EItem>();

                // iDeadband is passed by ref, so any value the server writes back is used for the
                // next subscription's call.
                int iDeadband = 1000;

                for (int i = 0; i < iSubCount; i++)
                {
                    // Connection is checked once per subscription, not before each batch.
                    if (!_Items[0].Server.Connected)
                        _Items[0].Server.Connect();

                    // Subscriptions are named newsub0, newsub1 and so on, one per loop pass.
                    ISubscription ThisSub = _Items[0].Server.AddSubscription("newsub" + i.ToString(), true, ref iDeadband);
                    // Data-change events are hooked up as soon as each subscription exists, before
                    // any items are added.
                    _Items[0].Server.AddDataChangedEvent(ThisSub);

                    for (int s = 0; s < iSubCalls; s++)
                    {
                        List<EItem> Adding = new List<EItem>();

                        int _n = -1;

                        // The range is half-open. Example: i=1, s=2, 10 per subscription, 4 per
                        // add gives start 18 and end 22, so items 18–21 are added.
                        int start = i * iItemsPerSub + s * iItemsPerAdd;
                        int end = i * iItemsPerSub + s * iItemsPerAdd + iItemsPerAdd;

                        // Each batch rescans the list from the start, skipping indexes below start
                        // and stopping at end.
                        foreach (var Item in _Items)
                        {
                            _n++;

                            if (_n < start)
                                continue;
                            if (_n >= end)
                                break;

                            Adding.Add(Item);
                        }

                        displaymessage("Adding items " + start.ToString() + " to " + end.ToString(), ProgressDisplay);

                        // All collects every batch so the optional final read covers everything
                        // added.
                        All.AddRange(Adding);

                        // bResult is not inspected; the items are enabled whatever it returns.
                        bool bResult = ThisSub.AddItems(Adding);

                        ThisSub.EnableItems(Adding, true);

                        if (bReadAfterEachAdd)
                        {
                            // The per-batch read covers only the items just added.
                            _Items[0].Server.ReadItems(Adding);
                        }
                        
                        System.Threading.Thread.Sleep(iThreadSleep);

                    }
                }

                if (bReadAllItems)
                {
                    _Items[0].Server.ReadItems(All);
                }

            }
            catch (Exception ex)
            {
                // The log entry carries a numeric prefix. The error text stays on the dialog for
                // three seconds before it closes.
                LogTrace.WriteError("24040461 - There was an error trying to test client behavior. Exception " + ex.Message);
                displaymessage("Error. Stopping...", ProgressDisplay);

                System.Threading.Thread.Sleep(3000);
            }
            finally
            {
                // The dialog is closed on success, on error and after the early return.
                ProgressDisplay.Close();
            }
        }

        #endregion

        #region MQTTTools
        /// <summary>
        /// After the MQTT publisher dialog returns OK, copies its options and ProgID into a new
        /// ServerInfo typed MQTTPublisher. It builds a server on a new EComputer named in the
        /// dialog. Then it asks where to save that computer as XML under a Root element.
        /// </summary>
        private void mqttPublisherSetupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (AddMqttServer addMqttServer = new AddMqttServer(m_localcomputer, true, Utilities.LoadKnownOPCServers(m_localcomputer.BrowsePath, true)))
            {
                if (addMqttServer.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        var si = new Utilities.ServerInfo();
                        si.Options = addMqttServer.ServerInfo.Options;
                        si.NewOptions = addMqttServer.ServerInfo.NewOptions;
                        si.Type = Utilities.ServerType.MQTTPublisher;
                        si.ProgID = addMqttServer.ServerInfo.ProgID;

                        var localcomp = new EComputer(null, addMqttServer.sComputerName);
                        var eServer = CreateServerFromServerInfo(localcomp, si);
                        localcomp.Servers.Add(eServer);

                        // Wrapper document; the serialized computer becomes the only child of
                        // Root.
                        XDocument xOptions = new XDocument(new XElement("Root"));

                        var sd = new SaveFileDialog();
                        sd.Filter = "xml files (*.xml)|*.xml";
                        sd.FileName = "mqttserver";
                        // If the save dialog is cancelled, the server built above is discarded and
                        // nothing is written.
                        if (sd.ShowDialog() == DialogResult.OK)
                        {
                            var sFile = sd.FileName;
                            var utf8Writer = new XmlSerializer(typeof(EComputer));
                            XDocument doc = new XDocument();

                            // The using block closes the writer, which completes the in-memory
                            // document before it is read.
                            using (XmlWriter writer = doc.CreateWriter())
                            {
                                // The server's Computer property is serialized, not the server
                                // object itself.
                                utf8Writer.Serialize(writer, eServer.Computer);
                            }

                            // The round trip through a string turns the serialized document into
                            // an element that can be attached under Root.
                            xOptions.Root.Add(XElement.Parse(doc.ToString()));

                            xOptions.Save(sFile);
                        }


                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Installs a service with a fixed name and executable path in auto-start mode, then shows
        /// the True/False result as both text and caption. bStart is passed by ref but not read
        /// afterwards. The method awaits nothing, so it runs synchronously on the UI thread.
        /// </summary>
        private async void shortcutTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sServiceName = "OPC - ICONICS.SimulatorOPCDA.2";
            bool bStart = false;
            string sExeName = "C:\\Users\\sample.user\\Desktop\\Iconics Service Test\\OPC - ICONICS.SimulatorOPCDA.2.exe";
            bool bResult = Resources.ServiceInstallationHelpers.ServiceInstaller.InstallService(sExeName, sServiceName, sServiceName, sServiceName, Resources.ServiceInstallationHelpers.StartMode.Auto, null, null, ref bStart);
            MessageBox.Show(bResult.ToString(), bResult.ToString());
        }
        #endregion

        private void sQLItemImportToolStripMenuItem_Click_1(object sender, EventArgs e)
        {

        }

        #region UA_A&C
        /// <summary>
        /// Uses the list view on the last tab whose Tag is a UAServer. If exactly one row is
        /// selected, opens the event view with the list view's UAItem and the event fields held in
        /// the row condition's Handle.
        /// </summary>
        private void viewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ListView lvMessages = null;

            foreach (System.Windows.Forms.TabPage oItem in tabcrtl_ListviewTabs.TabPages)
            {
                if (oItem.Tag is UAServer)
                {
                    lvMessages = oItem.Controls.OfType<System.Windows.Forms.ListView>().First();
                }
            }

            // With no UA tab, lvMessages stays null; the resulting exception is swallowed by the
            // empty catch and nothing happens.
            try
            {
                if (lvMessages.SelectedItems.Count != 1)
                    return;

                ConditionState Condition = (ConditionState)(lvMessages.SelectedItems[0].Tag);

                var ACView = new Resources.Modals.ACEventView();

                // Handle is cast with as, so null is passed when it is not an EventFieldList.
                ACView.ShowDialog(lvMessages.Tag as UAItem, Condition.Handle as Opc.Ua.EventFieldList);
            }
            catch (Exception ex1)
            {
            }
        }

        /// <summary>
        /// The clicked menu entry's Tag holds its EventSeverity. Each UA tab's UAItem filter takes
        /// that severity and is sent to the server. The list is then cleared, removing rows shown
        /// under the old filter.
        /// </summary>
        private void SeverityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (System.Windows.Forms.TabPage oItem in tabcrtl_ListviewTabs.TabPages)
            {
                UAServer UAs = oItem.Tag as UAServer;

                if (UAs != null)
                {
                    // First() throws if a UA tab holds no ListView, and nothing in this handler
                    // catches it.
                    ListView oLvMessages = oItem.Controls.OfType<System.Windows.Forms.ListView>().First();

                    (oLvMessages.Tag as UAItem).FilterDefinition.Severity = (EventSeverity)((ToolStripMenuItem)sender).Tag;

                    UAs.UpdateFilter(oLvMessages.Tag as UAItem, (oLvMessages.Tag as UAItem).FilterDefinition);

                    oLvMessages.Items.Clear();
                }
            }
        }

        /// <summary>
        /// Unlike the other actions, this one checks only for a missing server, so it can call the
        /// server with an empty condition list.
        /// </summary>
        private void addCommentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UAServer Theserver = null;

            List<ConditionState> TheConditions = null;

            GetSelectedConditions(out Theserver, out TheConditions);
            if (Theserver == null)
                return;

            StringInput strInput = new StringInput();
            if (strInput.ShowDialog() == DialogResult.OK)
            {
                // The text entered becomes the comment argument of the method. Acknowledge and Confirm
                // below pass it the same way; Enable and Disable take no arguments.
                CallMethodResultCollection results = Theserver.CallACMethod(Opc.Ua.MethodIds.ConditionType_AddComment,TheConditions, strInput.sInput);
            }
        }

        /// <summary>
        /// Returns the server and list view of the last tab tagged UAServer. The condition list is
        /// never null. It gets an entry only when exactly one row is selected, so it holds zero or
        /// one condition, taken from that row's Tag.
        /// </summary>
        private void GetSelectedConditions(out UAServer theserver, out List<ConditionState> conditons)
        {
            ListView lvMessages = null;

             theserver = null;

             conditons = new List<ConditionState>();
            foreach (System.Windows.Forms.TabPage oItem in tabcrtl_ListviewTabs.TabPages)
            {
                UAServer UAs = oItem.Tag as UAServer;

                if (UAs != null)
                {
                    theserver = UAs;

                    lvMessages = oItem.Controls.OfType<System.Windows.Forms.ListView>().First();
                }
            }
            // With no UA tab, the server stays null and the list stays empty.
            if (lvMessages == null)
                return;

            // With several rows selected, the server is returned with an empty list, which the
            // acknowledge, confirm, enable and disable handlers treat as nothing to do.
            if (lvMessages.SelectedItems.Count != 1)
                return ;

            foreach (System.Windows.Forms.ListViewItem ConditionItem in
                lvMessages.SelectedItems)
            {
                conditons.Add((ConditionState)ConditionItem.Tag);
            }

        }

        /// <summary>
        /// Prompts for comment text; cancelling the prompt sends nothing. The call results are not
        /// examined.
        /// </summary>
        private void acknowledgeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UAServer Theserver = null;

            List<ConditionState> TheConditions = null;

            GetSelectedConditions(out Theserver, out TheConditions);
            if (Theserver == null || TheConditions.Count == 0)
                return;

            StringInput strInput = new StringInput();
            if (strInput.ShowDialog() == DialogResult.OK)
            {
                CallMethodResultCollection results = Theserver.CallACMethod(Opc.Ua.MethodIds.AcknowledgeableConditionType_Acknowledge, TheConditions, strInput.sInput);
            }
        }

        /// <summary>
        /// Same flow as acknowledge, with the confirm method and the entered comment.
        /// </summary>
        private void confirmToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UAServer Theserver = null;

            List<ConditionState> TheConditions = null;

            GetSelectedConditions(out Theserver, out TheConditions);
            if (Theserver == null || TheConditions.Count == 0)
                return;

            StringInput strInput = new StringInput();
            if (strInput.ShowDialog() == DialogResult.OK)
            {
                CallMethodResultCollection results = Theserver.CallACMethod(Opc.Ua.MethodIds.AcknowledgeableConditionType_Confirm, TheConditions, strInput.sInput);
            }
        }

        /// <summary>
        /// The text prompt still appears, but its input is not passed. Pressing OK acts only as
        /// confirmation before the call.
        /// </summary>
        private void enableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UAServer Theserver = null;

            List<ConditionState> TheConditions = null;

            GetSelectedConditions(out Theserver, out TheConditions);
            if (Theserver == null || TheConditions.Count == 0)
                return;

            StringInput strInput = new StringInput();
            if (strInput.ShowDialog() == DialogResult.OK)
            {
                CallMethodResultCollection results = Theserver.CallACMethod(Opc.Ua.MethodIds.ConditionType_Enable, TheConditions, null);
            }
        }

        /// <summary>
        /// Same flow as enable: the prompt acts only as confirmation, and no arguments are sent.
        /// </summary>
        private void disableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UAServer Theserver = null;

            List<ConditionState> TheConditions = null;

            GetSelectedConditions(out Theserver, out TheConditions);
            if (Theserver == null || TheConditions.Count == 0)
                return;

            StringInput strInput = new StringInput();
            if (strInput.ShowDialog() == DialogResult.OK)
            {
                CallMethodResultCollection results = Theserver.CallACMethod(Opc.Ua.MethodIds.ConditionType_Disable, TheConditions, null);
            }
        }

        /// <summary>
        /// Show opens the form modelessly, so the handler returns at once and only construction or
        /// display errors are caught.
        /// </summary>
        private void translateConfigFilestranslateConfigFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Call OPCExpert.Modals.TranslateRemoteConfigFiles
                var rcf = new OPCExpert.Modals.TranslateRemoteConfigFiles();
                rcf.Show();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError($"An error occurred while opening the Translate Remote Config Files form. Error: {ex}");
                return;
            }
        }

        /// <summary>
        /// Chooses the direction by extension: a .csv file is converted to JSON and a .json file to
        /// CSV. The comparison is case-sensitive, so an upper-case extension reaches the else
        /// branch and nothing is converted.
        /// </summary>
        private void aCFileConverterTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                using (var ofdFileToConvert = new OpenFileDialog { Filter = "CSV, JSON|*.csv;*.json" })
                {
                    if (ofdFileToConvert.ShowDialog() == DialogResult.OK)
                    {
                        var sFilePath = ofdFileToConvert.FileName;
                        if (Path.GetExtension(sFilePath) == ".csv")
                        {
                            ACFileConverter.CSVfileToJSON(sFilePath);
                        }
                        else if (Path.GetExtension(sFilePath) == ".json")
                        {
                            ACFileConverter.JSONfileToCSV(sFilePath);
                        }
                        else
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception, including its stack trace, goes to the log.
                LogTrace.WriteError($"An error occurred while opening the A&C FileConverter. Error: {ex}");
                return;
            }
        }
        #endregion
    }
}
