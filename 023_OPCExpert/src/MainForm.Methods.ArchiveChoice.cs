/*
 * Creates a new archive or publisher for a set of items, according to the kind the caller picks.
 * Each branch shows its own set-up dialog and does nothing more unless that dialog returns OK.
 * After OK, a marquee progress window is shown on a thread of its own, and the branch hands the
 * dialog's settings to set-up helpers; most helpers return a ServerTab, which is started once the
 * switch ends. The data diode branch works differently: it writes its computer set-up and item
 * cache to a folder, then installs the UA server from options flagged in that branch. The SQL,
 * MySQL and SQLite branches keep their dialog settings in XML files between runs.
 */
using Access_Control_Manager;
using CommonInterfaces;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;
using ServerType = CommonInterfaces.Utilities.ServerType;
using ExpertModals;
using Expert_Server_Configuration;
using Nevron.Chart;
using OPCExpert.Modals;
using Resources;
using Resources.InterProcess;
using Resources.Modals;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace OPCExpert
{
    /// <summary>
    /// Summary description for MainForm.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// The return value depends on the branch. A branch that completes its set-up returns
        /// false, as does a Cancel in the CSV, SQL, MySQL, SQLite and MongoDB dialogs, and so does
        /// an unknown choice. Any other dialog result in those five returns true. In the MQTT
        /// broker, Azure, Amazon and RestAPI branches, any result other than OK, Cancel included,
        /// leaves bCancelled true and so returns true. The data diode branch always returns false.
        /// </summary>
        private bool SetUpNewArchiveSwitchCase(List<EItem> items, ArchiveChoiceType choice)
        {
            // This starts true, and each branch clears it only on the path where its dialog
            // returned OK, so every other path returns true unless a branch returns earlier.
            bool bCancelled = true;
            string sfilename = "";
            SQLArchive dlgSQLArchive = null;
            ServerTab myTab = null;
            // Only the data diode branch fills this, and only when its option lookup succeeds.
            // After the switch it is the sole input to InstallUAServer.
            Dictionary<UAServerManager, UAServerCreator> UAServer_Options = null;

            // The bar is built on the calling thread but is not shown until a dialog returns OK.
            // Stop and Cancel are hidden, so the set-up cannot be interrupted from it. Adding half
            // the form's width and height to the form's location puts the bar's corner at the
            // form's centre.
            CustomProgressBar progress_bar = new CustomProgressBar("OPC Expert Archive Creation");
            progress_bar.StopVisible(false);
            progress_bar.CancelVisible(false);
            progress_bar.SetLocation(Location.X + (Width / 2), Location.Y + (Height / 2));
            progress_bar?.SetStyle(ProgressBarStyle.Marquee);
            // Under Mono every window shares one X connection: the window's message loop on a thread of its own takes the X
            // events of the main window, which this thread works in ('Collection was modified' in Hwnd.AddInvalidArea, or a
            // hang as a list scrolls). There the set-up runs without it, as when it runs as a service.
            bool bNoProgressWindow = RunningasService || Type.GetType("Mono.Runtime") != null;

            switch (choice)
            {
                // The data diode publisher is described entirely by the dialog. The selected items
                // go in as PublisherInputItems, and no ServerTab is created, so nothing is started
                // at the end for this branch.
                case ArchiveChoiceType.MqttDataDiode:{
                    using (AddMqttServer dlgAddMqttServer = new AddMqttServer(m_localcomputer, true, Utilities.LoadKnownOPCServers(m_localcomputer.BrowsePath, true)))
                    {
                        dlgAddMqttServer.PublisherInputItems = items;
                        dlgAddMqttServer.DataDiodeMode = true;
                        if (dlgAddMqttServer.ShowDialog() == DialogResult.OK)
                        {
                            if (!bNoProgressWindow)
                            {
                                // ShowDialog blocks, so the bar runs its own modal loop on this
                                // new thread while the set-up below goes on here and updates
                                // labels. The IsDisposed check stops the thread from showing a
                                // form that has already been closed, for example if the set-up
                                // finished before the thread got to run.
                                var thr = new Thread(() => { if (!progress_bar.IsDisposed)progress_bar.ShowDialog(); });
                                thr.Start();
                            }
                            progress_bar?.SetLabel("Creating MQTT Publisher...");
                            bCancelled = false;

                            progress_bar?.SetLabel("Finding target computer...");
                            // In this branch the computer that FindProperComputer returns is not
                            // kept; the publisher computer is built from the dialog's computer
                            // name instead.
                            FindProperComputer(dlgAddMqttServer.ServerInfo.ProgID, true, false);

                            progress_bar?.SetLabel("Setting up MQTT Publisher...");

                            // Only the options, the new options and ProgID are copied from the
                            // dialog. The type is always MQTTPublisher, whatever type the dialog's
                            // ServerInfo carries.
                            ServerInfo mqttPublisher = new ServerInfo
                            {
                                Options = dlgAddMqttServer.ServerInfo.Options,
                                NewOptions = dlgAddMqttServer.ServerInfo.NewOptions,
                                Type = ServerType.MQTTPublisher,
                                ProgID = dlgAddMqttServer.ServerInfo.ProgID
                            };

                            // The new EComputer is named after the computer chosen in the dialog
                            // and holds only this one publisher server, so the file written below
                            // describes just that server.
                            var newPublisherComputer = new EComputer(null, dlgAddMqttServer.sComputerName);
                            var newPublisherServer = CreateServerFromServerInfo(newPublisherComputer, mqttPublisher);
                            newPublisherComputer.Servers.Add(newPublisherServer);
                            // The path is relative, so the folder is created under the process's
                            // current working directory. Directory.CreateDirectory does nothing if
                            // the folder already exists.
                            var folderpath = $"OPC Expert MQTT Publisher Server";

                            System.IO.Directory.CreateDirectory(folderpath);
                            // The computer is serialized into a separate XDocument, then parsed
                            // and added under the Root element. The resulting file holds a Root
                            // element around the serialized EComputer, and Save replaces any
                            // earlier ServerSetup.xml in the folder.
                            var doc = new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("Root"));
                            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(EComputer));
                            var xmlDocument = new System.Xml.Linq.XDocument();

                            using (var writer = xmlDocument.CreateWriter())
                            {
                                serializer.Serialize(writer, newPublisherServer.Computer);
                            }
                            doc.Root.Add(System.Xml.Linq.XElement.Parse(xmlDocument.ToString()));
                            doc.Save(System.IO.Path.Combine(folderpath, "ServerSetup.xml"));
                            // The item cache is written next to ServerSetup.xml in the same
                            // folder, under the name ItemCache.csv.
                            SaveFile(System.IO.Path.Combine(folderpath, "ItemCache.csv"));

                            // Each creator is marked as changed and not installed, set to run as a
                            // service, and set to start automatically. InstallUAServer is called
                            // with these options after the switch. If the lookup fails,
                            // UAServer_Options stays null and nothing is installed.
                            if (TryGetServerOptionsSpecific("OPC Expert MQTT Publisher UA Server", out Dictionary<UAServerManager, UAServerCreator> options, true))
                            {
                                foreach (var item in options)
                                {
                                    item.Value.ConfigurationChanged = true;
                                    item.Value.Installed = false;
                                    item.Value.RunAsService = true;
                                    item.Value.AutoStart = true;
                                }
                                UAServer_Options = options;
                            }
                        }
                    }
                    break;
                }

                // The broker publisher needs two parts: a store-and-forward archive for the
                // selected items, and a subscriber configured on the computer that runs the target
                // server.
                case ArchiveChoiceType.MqttBroker:{
                    using (AddMqttServer dlgAddMqttServer = new AddMqttServer(m_localcomputer, true, Utilities.LoadKnownOPCServers(m_localcomputer.BrowsePath, true)))
                    {
                        // This default is overwritten by FindProperComputer once the dialog
                        // returns OK. It is only kept when the dialog is not confirmed, and in
                        // that case it is never used.
                        var targetcomputer = m_localcomputer;
                        dlgAddMqttServer.PublisherInputItems = items;

                        if (dlgAddMqttServer.ShowDialog() == DialogResult.OK)
                        {
                            ////if the program isn't running as a service then create the progress bar
                            if (!bNoProgressWindow)
                            {
                                var thr = new Thread(() => { if (!progress_bar.IsDisposed)progress_bar.ShowDialog(); });
                                thr.Start();
                            }
                            progress_bar?.SetLabel("Creating MQTT Publisher...");
                            bCancelled = false;

                            ////close all JSON treeviewers
                            foreach (KeyValuePair<IJsonTreeViewer, JsonTreeViewer> treeviewer in JsonTreeViewers)
                            {
                                treeviewer.Value?.Close();
                                treeviewer.Value?.Dispose();
                            }
                            ////reset our list of treeviewers, they will point to stale data since we have finished with our JSON
                            JsonTreeViewers = new Dictionary<IJsonTreeViewer, JsonTreeViewer>();

                            ////search for the target server name, in the server cache and let the user know if they can't find it
                            progress_bar?.SetLabel("Finding target computer...");
                            targetcomputer = FindProperComputer(dlgAddMqttServer.ServerInfo.ProgID, true, false);

                            progress_bar?.SetLabel("Setting up MQTT Publisher...");
                            // The store-and-forward tab is set up first and is the tab started
                            // after the switch. The subscriber is then configured on the target
                            // computer with the same ServerInfo.
                            myTab = SetupMqttArchiveStoreAndForward(dlgAddMqttServer.ServerInfo, items, dlgAddMqttServer.CSVSArchiveDialog, progress_bar);
                            SetUpMqttSubscriberWithNewOptions(targetcomputer, dlgAddMqttServer.ServerInfo, progress_bar);
                        }
                    }
                    break;
                }

                // The Azure dialog has no item list passed in. Its NativeAzure flag decides
                // whether the native Azure store-and-forward is used, or an MQTT publisher with an
                // MQTT subscriber.
                case ArchiveChoiceType.AzureBroker:{ 
                    using (AddAzureServer dlgAddAzureServer = new AddAzureServer(m_localcomputer, true))
                    {
                        if (dlgAddAzureServer.ShowDialog() == DialogResult.OK)
                        {
                            //if the program isn't running as a service then create the progress bar
                            if (!bNoProgressWindow)
                            {
                                var thr = new Thread(() => { if (!progress_bar.IsDisposed) progress_bar.ShowDialog(); });
                                thr.Start();
                            }
                            
                            progress_bar?.SetLabel("Creating Amazon Publisher...");
                            bCancelled = false;
                            
                            //search for the target server name, in the server cache and let the user know if they can't find it
                            progress_bar?.SetLabel("Finding target computer...");
                            var targetcomputer = FindProperComputer(dlgAddAzureServer.ServerInfo.ProgID, true, false);

                            progress_bar?.SetLabel("Setting up Azure Publisher...");
                            // Both paths return the tab that is started after the switch. Only the
                            // MQTT path also sets up a subscriber on the target computer.
                            if (dlgAddAzureServer.NativeAzure)
                            {
                                myTab = SetupAzureArchiveStoreAndForward(dlgAddAzureServer.ServerInfo, items, dlgAddAzureServer.CSVSArchiveDialog, progress_bar); 
                            }
                            else{
                                //we create an mqtt publisher and then an mqtt client
                                myTab = SetupMqttArchiveStoreAndForward(dlgAddAzureServer.ServerInfo, items, dlgAddAzureServer.CSVSArchiveDialog, progress_bar);
                                SetUpMqttSubscriberWithNewOptions(targetcomputer, dlgAddAzureServer.ServerInfo, progress_bar);
                            }
                        }
                    }
                    break;
                }

                // Amazon always takes the MQTT route. The dialog is switched to publisher mode
                // before it is shown, and no CSV archive dialog is passed to the store-and-forward
                // set-up.
                case ArchiveChoiceType.AmazonBroker:{

                    using (AddAmazonServer dlgAddAmazonServer = new AddAmazonServer())
                    {
                        dlgAddAmazonServer.PublisherServer = true;
                        var targetcomputer = m_localcomputer;
                        if (dlgAddAmazonServer.ShowDialog() == DialogResult.OK)
                        {
                            //if the program isn't running as a service then create the progress bar
                            if (!bNoProgressWindow)
                            {
                                var thr = new Thread(() => { if (!progress_bar.IsDisposed)progress_bar.ShowDialog(); });
                                thr.Start();
                            }

                            progress_bar?.SetLabel("Creating MQTT Amazon Publisher...");
                            bCancelled = false;

                            //search for the target server name, in the server cache and let the user know if they can't find it
                            progress_bar?.SetLabel("Finding target computer...");
                            targetcomputer = FindProperComputer(dlgAddAmazonServer.ServerInfo.ProgID, true, false);

                            
                            progress_bar?.SetLabel("Setting up MQTT Amazon Publisher store and forward...");
                            myTab = SetupMqttArchiveStoreAndForward(dlgAddAmazonServer.ServerInfo, items, null, progress_bar);
                            progress_bar?.SetLabel("Setting up MQTT Amazon Publisher options...");
                            SetUpMqttSubscriberWithNewOptions(targetcomputer, dlgAddAmazonServer.ServerInfo, progress_bar);

                        }
                    }
                    break;
                }

                // RestAPI needs no target computer lookup. The dialog is put in publisher mode and
                // prefilled with the endpoint from GetDefaultRestApiEndpoint.
                case ArchiveChoiceType.RestAPI:{

                    using (AddRestAPIServer dlgAddRestAPIServer = new AddRestAPIServer())
                    {
                        dlgAddRestAPIServer.Publisher = true;
                        dlgAddRestAPIServer.DefaultEndPoint = GetDefaultRestApiEndpoint();
                        if (dlgAddRestAPIServer.ShowDialog() == DialogResult.OK)
                        {
                            if (!bNoProgressWindow)
                            {
                                var thr = new Thread(() => { if (!progress_bar.IsDisposed) progress_bar.ShowDialog(); });
                                thr.Start();
                            }
                            
                            bCancelled = false;
                            progress_bar?.SetLabel("Setting up RestAPI Archive Server...");
                            myTab = SetupRestApiArchiveStoreAndForward(dlgAddRestAPIServer.ServerInfo, items, null, progress_bar);
                        }
                    }
                    break;
                }

                // CSV archives are written on the local computer. The branch picks a file name
                // that no existing CSV resource uses, then reuses or creates an archive tab for
                // them.
                case ArchiveChoiceType.CsvExcel:{
                    using (CSVArchive dlgCSVArchive = new CSVArchive())
                    {
                        EComputer localhostComputer = new EComputer(null, "localhost");
                        List<Resource> existingCsvs = new List<Resource>();
                        existingCsvs.AddRange(localhostComputer.BrowseSpecific(EComputer.BrowseType.CSV).Cast<Resource>());

                        // The loop repeats full passes until one pass finds no clash, and names
                        // are compared without regard to case. For example, with existing CSVs
                        // "History" and "History2" in that order, the first pass matches "History"
                        // and moves to "History2", then matches that and moves to "History3". The
                        // second pass finds nothing, so the name is "History3".
                        sfilename = "History";
                        int historyNumber = 1;
                        bool bNameTaken;
                        do
                        {
                            bNameTaken = false;
                            foreach (Resource csvs in existingCsvs)
                            {
                                if (csvs.UserFriendlyName.ToLower() == sfilename.ToLower())
                                {
                                    bNameTaken = true;
                                    historyNumber++;
                                    sfilename = "History" + historyNumber.ToString();
                                }
                            }
                        } while (bNameTaken);

                        // suffix keeps the value 1, so the text "1" is appended once for each
                        // archive-type tab. For example, "History" with two archive tabs becomes
                        // "History11".
                        int suffix = 1;
                        if (ArchiveSetupExists())
                        {
                            foreach (ServerTab serv in m_UAServers.Keys.Where(serv => serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive))
                            {
                                sfilename += suffix.ToString();
                            }
                        }

                        // This reads the first element, so items must hold at least one element in
                        // this branch. When that first item is an AESource, the dialog is set to
                        // Excel format.
                        if (items[0] is AESource)
                            dlgCSVArchive.bExcelFormat = true;

                        dlgCSVArchive.CSVFilename = sfilename;
                        dlgCSVArchive.Items = items;
                        dlgCSVArchive.DisplayExample();
                        DialogResult res = dlgCSVArchive.ShowDialog();
                        if (res == DialogResult.OK)
                        {
                            bCancelled = false;

                            //if the program isn't running as a service then create the progress bar
                            if (!bNoProgressWindow)
                            {
                                var thr = new Thread(() => { if (!progress_bar.IsDisposed)progress_bar.ShowDialog(); });
                                thr.Start();
                            }

                            progress_bar?.SetLabel("Checking for existing archive tabs...");
                            // The first archive-type tab in m_UAServers is reused, and a new one
                            // is only created when none exists. CreateCsvArchive then gets the
                            // dialog, the items and the progress bar.
                            myTab = m_UAServers.Keys.ToList().FirstOrDefault(serv => serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive);
                            if (myTab == null)
                            {
                                progress_bar?.SetLabel("Creating new archive tab...");
                                myTab = CreateArchiveControl();
                            }
                            
                            progress_bar?.SetLabel("Creating CSV Archive...");
                            CreateCsvArchive(dlgCSVArchive, items, progress_bar);
                        }
                        else if (res == DialogResult.Cancel)
                        {
                            //close the progress bar if it has been opened
                            progress_bar?.Close();
                            // A Cancel returns straight away, after closing the bar and without
                            // starting any tab. Any other result that is not OK leaves bCancelled
                            // true.
                            return false;
                        }
                        else
                            bCancelled = true;
                    }
                    break;
                }

                // The dialog's last settings are loaded from this XML file. If nothing is loaded,
                // a fresh MSSQL dialog is used instead, and the settings are saved back under the
                // same name after the dialog closes.
                case ArchiveChoiceType.SQL:{
                    sfilename = @"SQLArchiveMSSQL.xml";
                    dlgSQLArchive = new SQLArchive();
                    var dialog = LoadModalDetails(dlgSQLArchive, sfilename);
                    if (dialog != null)
                        dlgSQLArchive = dialog as SQLArchive;
                    else
                        dlgSQLArchive = new SQLArchive(SQLArchive.SQLTYPE.MSSQL, false);

                    // First throws if m_ResourceList holds no ENetwork. If the network entry is
                    // not an ENetwork the as-cast yields null, so the resource list must contain a
                    // network entry before this branch runs.
                    dlgSQLArchive._EntireNetwork = m_ResourceList.First(t => t is ENetwork) as ENetwork;
                    foreach (EComputer computer in m_ResourceList.Where(t => t is EComputer))
                    {
                        dlgSQLArchive._Computers.Add(computer);
                    }                    
                    // SQLServers gets each instance name once, while PreSQLServers gets every
                    // SQLArchiveServer object. bFound is set as soon as at least one such server
                    // exists in the resource list.
                    foreach (SQLArchiveServer server in m_ResourceList.Where(t => t is SQLArchiveServer))
                    {
                        if (!dlgSQLArchive.SQLServers.Contains(server.ServerInstance))
                        {
                            dlgSQLArchive.SQLServers.Add(server.ServerInstance);
                        }
                        bFound = true;
                    }

                    foreach (SQLArchiveServer server in m_ResourceList.Where(t => t is SQLArchiveServer))
                    {
                        dlgSQLArchive.PreSQLServers.Add(server);
                        bFound = true;
                    }

                    // Only this MSSQL branch tells the dialog whether any AESource is among the
                    // items.
                    dlgSQLArchive.bAESourceInput = items.Any(t=> t is AESource);
                    dlgSQLArchive._Items = items;
                    System.Windows.Forms.DialogResult res = dlgSQLArchive.ShowDialog();
                    if (res == DialogResult.OK)
                    {
                        if (!bNoProgressWindow)
                        {
                            var thr = new Thread(() => { if (!progress_bar.IsDisposed)progress_bar.ShowDialog(); });
                            thr.Start();
                        }
                        progress_bar?.SetLabel("Setting up SQL Archive Server...");
                        // The new archiving path returns a tab, which is started after the switch.
                        // The older SetUpSQlArchive returns nothing, so myTab stays null and no
                        // tab is started here. In this MSSQL branch the new path is given null in
                        // place of the progress bar.
                        if (ExpertConfiguration.Options.UseNewArchiving)
                        {

                            progress_bar?.SetLabel("Setting up new SQL Archive Server...");
                            myTab = SetUpSQLArchiveNEW(dlgSQLArchive, items, null);
                            bCancelled = false;
                        }
                        else
                        {
                            SetUpSQlArchive(dlgSQLArchive, items, progress_bar);
                            bCancelled = false;
                        }  
                    }
                    else if(res == DialogResult.Cancel)//kill with fire if cancelled
                    {
                        //close the progress bar if it has been opened
                        progress_bar?.Close();
                        // Returning here skips SaveModalDetails, so settings entered in a
                        // cancelled dialog are not written to the file.
                        return false;
                    }
                    else
                        bCancelled = true;
                    // This runs after OK and after any result other than Cancel, so the dialog's
                    // settings are saved in both cases.
                    SaveModalDetails(dlgSQLArchive, sfilename);
                    break;
                }

                // MySQL follows the same steps as the MSSQL branch with its own settings file,
                // MYSQLArchiveServer resources and its own fallback type. It does not set
                // bAESourceInput, it passes the progress bar to the new path, and it closes the
                // dialog after saving.
                case ArchiveChoiceType.MySQL:{
                    sfilename = @"SQLArchiveMySQL.xml";
                    dlgSQLArchive = new SQLArchive();
                    var dialog = LoadModalDetails(dlgSQLArchive, sfilename);
                    if (dialog != null)
                        dlgSQLArchive = dialog as SQLArchive;
                    else
                        dlgSQLArchive = new SQLArchive(SQLArchive.SQLTYPE.MySQL, false);

                    dlgSQLArchive._EntireNetwork = m_ResourceList.First(t => t is ENetwork) as ENetwork;

                    foreach (EComputer computer in m_ResourceList.Where(t => t is EComputer))
                    {
                        dlgSQLArchive._Computers.Add(computer);
                    }

                    foreach (MYSQLArchiveServer server in m_ResourceList.Where(t => t is MYSQLArchiveServer))
                    {
                        if (!dlgSQLArchive.SQLServers.Contains(server.ServerInstance))
                        {
                            dlgSQLArchive.SQLServers.Add(server.ServerInstance);
                        }
                        bFound = true;
                    }

                    foreach (MYSQLArchiveServer server in m_ResourceList.Where(t => t is MYSQLArchiveServer))
                    {
                        dlgSQLArchive.PreSQLServers.Add(server);
                        bFound = true;
                    }

                    dlgSQLArchive._Items = items;
                    System.Windows.Forms.DialogResult res = dlgSQLArchive.ShowDialog();
                    if (res == DialogResult.OK)
                    {
                        if (!bNoProgressWindow)
                        {
                            var thr = new Thread(() => { if (!progress_bar.IsDisposed)progress_bar.ShowDialog(); });
                            thr.Start();
                        }
                        progress_bar?.SetLabel("Setting up SQL Archive Server...");
                        if (ExpertConfiguration.Options.UseNewArchiving)
                        {
                            progress_bar?.SetLabel("Setting up new SQL Archive Server...");
                            myTab = SetUpSQLArchiveNEW(dlgSQLArchive, items, progress_bar);
                            bCancelled = false;
                        }
                        else
                        {
                            SetUpSQlArchive(dlgSQLArchive, items, progress_bar);
                            bCancelled = false;
                        }
                    }
                    else if (res == DialogResult.Cancel)
                    {
                        //close the progress bar if it has been opened
                        progress_bar?.Close();
                        return false;
                    }

                    else
                        bCancelled = true;
                    SaveModalDetails(dlgSQLArchive, sfilename);
                    // The dialog is closed after its settings have been saved.
                    dlgSQLArchive.Close();
                    break;
                }

                // MongoDB builds a fresh dialog each time and neither loads nor saves its
                // settings. The using block disposes the dialog. A result other than OK or Cancel
                // returns true at once, which skips the start and close steps after the switch.
                case ArchiveChoiceType.MongoDB: {
                    using (dlgSQLArchive = new SQLArchive(SQLArchive.SQLTYPE.MongoDB, false))
                    {
                        dlgSQLArchive._EntireNetwork = m_ResourceList.First(t => t is ENetwork) as ENetwork;

                        foreach (EComputer computer in m_ResourceList.Where(t => t is EComputer))
                        {
                            dlgSQLArchive._Computers.Add(computer);
                        }

                        foreach (MongoDBArchiveServer server in m_ResourceList.Where(t => t is MongoDBArchiveServer))
                        {
                            if (!dlgSQLArchive.SQLServers.Contains(server.ServerInstance))
                            {
                                dlgSQLArchive.SQLServers.Add(server.ServerInstance);
                            }
                            bFound = true;
                        }

                        foreach (MongoDBArchiveServer server in m_ResourceList.Where(t => t is MongoDBArchiveServer))
                        {
                            dlgSQLArchive.PreSQLServers.Add(server);
                            bFound = true;
                        }

                        dlgSQLArchive._Items = items;

                        System.Windows.Forms.DialogResult res = dlgSQLArchive.ShowDialog();

                        if (res == DialogResult.OK)
                        {
                            if (!bNoProgressWindow)
                            {
                                var thr = new Thread(() => { if (!progress_bar.IsDisposed) progress_bar.ShowDialog(); });
                                thr.Start();
                            }
                            progress_bar?.SetLabel("Setting up SQL Archive Server...");
                            if (ExpertConfiguration.Options.UseNewArchiving)
                            {
                                progress_bar?.SetLabel("Setting up new SQL Archive Server...");
                                myTab = SetUpSQLArchiveNEW(dlgSQLArchive, items, progress_bar);
                                bCancelled = false;
                            }
                            else
                            {
                                SetUpSQlArchive(dlgSQLArchive, items, progress_bar);
                                bCancelled = false;
                            }
                        }
                        else if (res == DialogResult.Cancel)
                        {
                            //close the progress bar if it has been opened
                            progress_bar?.Close();
                            return false;
                        }
                        else
                            return true;
                    }
                    break;
                }

                // SQLite follows the MySQL branch, with its own settings file, SQLiteArchiveServer
                // resources and SQLITE as the fallback type.
                case ArchiveChoiceType.SQLite: {
                    sfilename = @"SQLArchiveSQLITE.xml";
                    dlgSQLArchive = new SQLArchive();
                    var dialog = LoadModalDetails(dlgSQLArchive, sfilename);
                    
                    if (dialog != null)
                        dlgSQLArchive = dialog as SQLArchive;
                    else
                        dlgSQLArchive = new SQLArchive(SQLArchive.SQLTYPE.SQLITE, false);

                    dlgSQLArchive._EntireNetwork = m_ResourceList.First(t => t is ENetwork) as ENetwork;

                    foreach (EComputer computer in m_ResourceList.Where(t => t is EComputer))
                    {
                        dlgSQLArchive._Computers.Add(computer);
                    }

                    foreach (SQLiteArchiveServer server in m_ResourceList.Where(t => t is SQLiteArchiveServer))
                    {
                        if (!dlgSQLArchive.SQLServers.Contains(server.ServerInstance))
                        {
                            dlgSQLArchive.SQLServers.Add(server.ServerInstance);
                        }
                        bFound = true;
                    }

                    foreach (SQLiteArchiveServer server in m_ResourceList.Where(t => t is SQLiteArchiveServer))
                    {
                        dlgSQLArchive.PreSQLServers.Add(server);
                        bFound = true;
                    }

                    dlgSQLArchive._Items = items;
                    System.Windows.Forms.DialogResult res = dlgSQLArchive.ShowDialog();
                    if (res == DialogResult.OK)
                    {
                        if (!bNoProgressWindow)
                        {
                            var thr = new Thread(() => { if (!progress_bar.IsDisposed)progress_bar.ShowDialog(); });
                            thr.Start();
                        }
                        progress_bar?.SetLabel("Setting up SQL Archive Server...");
                        if (ExpertConfiguration.Options.UseNewArchiving)
                        {
                            progress_bar?.SetLabel("Setting up new SQL Archive Server...");
                            myTab = SetUpSQLArchiveNEW(dlgSQLArchive, items, progress_bar);
                            bCancelled = false;
                        }
                        else
                        {
                            SetUpSQlArchive(dlgSQLArchive, items, progress_bar);
                            bCancelled = false;
                        }
                    }
                    else if(res == DialogResult.Cancel)
                    {
                        //close the progress bar if it has been opened
                        progress_bar?.Close();
                        return false;
                    }
                    else
                        bCancelled = true;
                    SaveModalDetails(dlgSQLArchive, sfilename);
                    // As in MySQL, the dialog is closed after SaveModalDetails has written its
                    // settings.
                    dlgSQLArchive.Close();
                    break;
                }

                default:{
                    //close the progress bar if it has been opened
                    progress_bar?.Close();
                    // Any choice not handled above closes the bar and returns false without
                    // showing a dialog.
                    return false;
                }
            }

            //making 100% sure the text is complete
            progress_bar?.SetLabel("Starting archive server...");

            // The data diode branch has no tab to start, so the UA server is installed instead
            // when options were found. bCancelled is then cleared whatever the dialog returned, so
            // this branch always returns false.
            if (choice== ArchiveChoiceType.MqttDataDiode)
            {
                if (UAServer_Options != null)
                {
                    InstallUAServer(UAServer_Options, progress_bar);
                }
                bCancelled = false;
            }
            else if (myTab != null)
            {
                // Only set-ups that return a tab reach Start: the MQTT, Azure, Amazon and RestAPI
                // helpers, CSV, and the new-archiving path of the three SQL branches.
                myTab?.Start();
            }

            //close the progress bar if it has been opened
            progress_bar?.Close();
            // The bar is closed here so that the modal loop on its thread ends. Its IsDisposed
            // check keeps the thread from showing it afterwards.
            return bCancelled;
        }
    }
}
