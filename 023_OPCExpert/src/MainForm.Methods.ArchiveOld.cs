/*
 * Lets the user pick an archive destination, configure it in a matching dialog and build and start
 * the archive server from it. SetUpNewArchiveOLD loops: it shows the destination chooser, then the
 * dialog for the chosen kind. On OK it shows a marquee progress window on its own thread and calls
 * setup helpers, which usually return a server tab that is started at the end. LoadModalDetails
 * and SaveModalDetails keep the Microsoft SQL Server, MySQL and SQLite dialog settings as XML
 * files between runs. The SQL side loads them before the dialog is shown and saves them only after
 * it is accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using CommonInterfaces;
using CommonInterfaces.Modals;
using Debugging;
using Expert_Server_Configuration;
using ExpertModals;
using LiteInterfaces;
using Resources;
using Resources.InterProcess;
using Resources.Modals;
using OPCExpert.Modals;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Runs the loop until one destination has been set up or the user cancels. When the
        /// chooser or a CSV or SQL-type dialog returns Cancel, the progress bar is closed and the
        /// method returns without creating anything. items is handed to every dialog and setup
        /// helper.
        /// </summary>
        private void SetUpNewArchiveOLD(List<EItem> items)
        {
            bool CSVFile = false;
            bool MQTTUsed = false;
            bool AzureUsed = false;
            bool AmazonUsed = false;
            bool SQLUsed = false;
            bool MySQLUsed = false;
            bool MongoDBUsed = false;
            bool SQLiteUsed = false;
            bool RestAPIUsed = false;
            // Stays true until a configuration dialog is accepted. A closed MQTT, Azure, Amazon or
            // Rest API dialog therefore brings the chooser back. A choice string that matches no
            // branch does the same.
            bool bContinue = true;
            string sXMLFileName = "";
            SQLArchive SQLform = null;
            // Filled only by the setup paths that return a tab. It stays null when the older SQL
            // path runs or nothing was accepted, so the final Start is skipped.
            ServerTab archivetab = null;

            CustomProgressBar pBar = new CustomProgressBar("OPC Expert Archive Creation");
            pBar.StopVisible(false);
            pBar.CancelVisible(false);
            // Places the progress window at the centre of this form: half the width and height
            // added to its top-left corner.
            pBar.SetLocation(Location.X + Width / 2,Location.Y + Height / 2);
            pBar?.SetStyle(ProgressBarStyle.Marquee);

            do
            {
                using (ArchiveChoice Achoice = new ArchiveChoice())
                {
                    if (Achoice.ShowDialog() == DialogResult.OK)
                    {
                        // Exactly one flag can be true, because each flag compares the same
                        // chooser string with a different literal. The chooser is disposed at the
                        // end of the using block, after the string has been read.
                        CSVFile = Achoice._choice == "CSV (Excel)";
                        MQTTUsed = Achoice._choice == "MQTT Broker";
                        AzureUsed = Achoice._choice == "Microsoft Azure";
                        AmazonUsed = Achoice._choice == "Amazon AWS";
                        SQLUsed = Achoice._choice == "Microsoft SQL Server";
                        MySQLUsed = Achoice._choice == "MySQL";
                        MongoDBUsed = Achoice._choice == "MongoDB";
                        SQLiteUsed = Achoice._choice == "SQLite";
                        RestAPIUsed = Achoice._choice == "Rest API";
                    }

                    else
                    {
                        // Cancelling the chooser ends the whole method, so the progress bar is
                        // closed here because it is never shown or reused.
                        pBar?.Close();
                        return;
                    }

                }

                if (MQTTUsed)
                {
                    using (AddMqttServer newLogServer = new AddMqttServer(m_localcomputer,true,
                               Utilities.LoadKnownOPCServers(m_localcomputer.BrowsePath,true)))
                    {
                        EComputer newdestination = m_localcomputer;

                        newLogServer.PublisherInputItems = items;

                        if (newLogServer.ShowDialog() == DialogResult.OK)
                        {
                            if (RunningasService == false)
                            {
                                // The progress bar is shown modally on a separate thread so this
                                // thread can go on with setup and update its label. The IsDisposed
                                // check stops the thread from showing a window that has already
                                // been closed. When running as a service the bar is never shown,
                                // but SetLabel and Close are still called on it.
                                Thread t1 = new Thread(() =>
                                {
                                    if (pBar.IsDisposed == false)
                                        pBar.ShowDialog();
                                });

                                t1.Start();
                            }

                            pBar?.SetLabel("Creating MQTT Publisher...");

                            // Cleared once the dialog is accepted, so this pass is the last run of
                            // the loop. The setup below then runs once.
                            bContinue = false;

                            // Closes and disposes every open JSON tree viewer window. It then
                            // replaces the dictionary with an empty one, so no stale viewer
                            // entries survive the new publisher setup.
                            foreach (KeyValuePair<IJsonTreeViewer, JsonTreeViewer> pair in JsonTreeViewers)
                            {
                                pair.Value?.Close();
                                pair.Value?.Dispose();
                            }

                            JsonTreeViewers = new Dictionary<IJsonTreeViewer, JsonTreeViewer>();

                            pBar?.SetLabel("Finding target computer...");

                            // Picks the computer that matches the ProgID the dialog produced. That
                            // computer is passed to the subscriber setup below.
                            newdestination = FindProperComputer(newLogServer.ServerInfo.ProgID,true,false);

                            pBar?.SetLabel("Setting up MQTT Publisher...");
                            // The store-and-forward setup returns the tab that is started after
                            // the loop. The CSV archive dialog chosen in the MQTT dialog is passed
                            // along with it.
                            archivetab = SetupMqttArchiveStoreAndForward(newLogServer.ServerInfo,items,newLogServer.CSVSArchiveDialog,pBar);

                            SetUpMqttSubscriberWithNewOptions(newdestination,newLogServer.ServerInfo,pBar);
                        }
                    }
                }
                else if (AzureUsed)
                {
                    using (AddAzureServer newLogServer = new AddAzureServer(m_localcomputer,true))
                    {
                        EComputer newdestination = m_localcomputer;


                        if (newLogServer.ShowDialog() == DialogResult.OK)
                        {
                            if (RunningasService == false)
                            {
                                Thread t1 = new Thread(() =>
                                {
                                    if (pBar.IsDisposed == false)
                                        pBar.ShowDialog();
                                });

                                t1.Start();
                            }

                            pBar?.SetLabel("Creating Amazon Publisher...");

                            bContinue = false;

                            pBar?.SetLabel("Finding target computer...");
                            newdestination = FindProperComputer(newLogServer.ServerInfo.ProgID,true,false);

                            pBar?.SetLabel("Setting up Azure Publisher...");
                            // A native Azure connection has its own store-and-forward setup.
                            // Otherwise Azure is handled as an MQTT publisher plus subscriber,
                            // like the MQTT branch. In the native case the computer found above is
                            // not used.
                            if (newLogServer.NativeAzure)
                            {
                                archivetab = SetupAzureArchiveStoreAndForward(newLogServer.ServerInfo, items, newLogServer.CSVSArchiveDialog, pBar);
                            }
                            else
                            {
                                archivetab = SetupMqttArchiveStoreAndForward(newLogServer.ServerInfo, items, newLogServer.CSVSArchiveDialog, pBar);
                                SetUpMqttSubscriberWithNewOptions(newdestination, newLogServer.ServerInfo, pBar);
                            }

                            
                            
                        }
                    }
                }
                else if (AmazonUsed)
                {
                    using (AddAmazonServer newLogServer = new AddAmazonServer())
                    {
                        newLogServer.PublisherServer = true;
                        EComputer newdestination = m_localcomputer;
                        if (newLogServer.ShowDialog() == DialogResult.OK)
                        {
                            if (RunningasService == false)
                            {
                                Thread t1 = new Thread(() =>
                                {
                                    if (pBar.IsDisposed == false)
                                        pBar.ShowDialog();
                                });

                                t1.Start();
                            }

                            pBar?.SetLabel("Creating MQTT Amazon Publisher...");

                            bContinue = false;

                            pBar?.SetLabel("Finding target computer...");

                            newdestination = FindProperComputer(newLogServer.ServerInfo.ProgID,true,false);

                            pBar?.SetLabel("Setting up MQTT Amazon Publisher store and forward...");
                            // Amazon has no CSV archive dialog, so null is passed in its place. It
                            // is then set up as an MQTT publisher with subscriber options.
                            archivetab = SetupMqttArchiveStoreAndForward(newLogServer.ServerInfo, items, null, pBar);

                            pBar?.SetLabel("Setting up MQTT Amazon Publisher options...");
                            SetUpMqttSubscriberWithNewOptions(newdestination, newLogServer.ServerInfo, pBar);
                        }
                    }
                }

                else if (RestAPIUsed)
                {
                    using (AddRestAPIServer newLogServer = new AddRestAPIServer())
                    {
                        newLogServer.Publisher = true;
                        // The dialog opens in publisher mode, prefilled with the endpoint
                        // GetDefaultRestApiEndpoint returns. The Rest API path skips the computer
                        // lookup and the subscriber setup.
                        newLogServer.DefaultEndPoint = GetDefaultRestApiEndpoint();

                        if (newLogServer.ShowDialog() == DialogResult.OK)
                        {
                            if (RunningasService == false)
                            {
                                Thread t1 = new Thread(() =>
                                {
                                    if (pBar.IsDisposed == false)
                                        pBar.ShowDialog();
                                });

                                t1.Start();
                            }


                            bContinue = false;

                         

                            pBar?.SetLabel("Setting up RestAPI Archive Server...");
                            archivetab = SetupRestApiArchiveStoreAndForward(newLogServer.ServerInfo, items, null, pBar);

                        }
                    }
                }
                else if (CSVFile)
                {
                    using (CSVArchive CSVform = new CSVArchive())
                    {

                        EComputer LocalComputer =
                            new EComputer(null, "localhost");
                        List<Resource> lResource = new List<Resource>();

                        // Collects the CSV resources found on the local computer so a new default
                        // file name can avoid their friendly names.
                        lResource.AddRange(LocalComputer.BrowseSpecific(EComputer.BrowseType.CSV).Cast<Resource>());

                        string sPotentialFile = "History";
                        int i = 1;
                        bool bfound = false;
                        //Iterate over folder and determine whether this archive already exists
                        do
                        {
                            // Rescans until a full pass finds no case-insensitive match. Each
                            // match raises the suffix. For example, with "History" and "History2"
                            // present, the name becomes "History2" and then "History3", and a
                            // final pass with no match ends the loop.
                            bfound = false;
                            foreach (Resource client in lResource)
                            {
                                if (client.UserFriendlyName.ToLower() == sPotentialFile.ToLower())
                                {
                                    bfound = true;
                                    i++;
                                    sPotentialFile = "History" + i;
                                }
                            }
                        } while (bfound);

                        int j = 1;
                        // When archive setups exist, "1" is appended once for each archive server
                        // tab. For example, "History3" with two archive tabs becomes "History311".
                        if (ArchiveSetupExists())
                        {
                            foreach (ServerTab servertab in m_UAServers.Keys.Where(serv => (serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive)))
                            {
                                sPotentialFile = sPotentialFile + j;
                            }
                        }

                        // items must hold at least one element here. An AESource as the first item
                        // switches the CSV dialog to Excel format.
                        if (items[0] is AESource)
                            CSVform.bExcelFormat = true;

                        CSVform.CSVFilename = sPotentialFile;
                        CSVform.Items = items;
                        CSVform.DisplayExample();

                        // OK sets up the archive, Cancel leaves the method, and any other result
                        // repeats the loop with the chooser.
                        DialogResult dr = CSVform.ShowDialog();
                        if (dr == DialogResult.OK)
                        {
                            bContinue = false;

                            if (RunningasService == false)
                            {
                                Thread t1 = new Thread(() =>
                                {
                                    if (pBar.IsDisposed == false)
                                        pBar.ShowDialog();
                                });

                                t1.Start();
                            }

                            pBar?.SetLabel("Checking for existing archive tabs...");

                            // Reuses the first existing archive server tab when there is one. A
                            // new archive control is created only when none exists. Either way the
                            // tab is started after the loop.
                            archivetab = m_UAServers.Keys.ToList().FirstOrDefault(serv => (serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive));

                            if (archivetab == null)
                            {
                                pBar?.SetLabel("Creating new archive tab...");

                                archivetab = CreateArchiveControl();
                            }


                            pBar?.SetLabel("Creating CSV Archive...");
                            CreateCsvArchive(CSVform, items,pBar);
                        }
                        else if (dr == DialogResult.Cancel)
                        {
                            pBar?.Close();
                            return;
                        }

                        else
                        {
                            // The continue jumps to the loop condition, which is still true, so
                            // the chooser is shown again.
                            bContinue = true;
                            continue;
                        }
                    }
                }
                else if (SQLUsed)
                {
                    sXMLFileName = "SQLArchiveMSSQL.xml";

                    SQLform = new SQLArchive();
                    // The form passed in only supplies the type for deserialisation. A saved form
                    // replaces it, and a new Microsoft SQL Server form is used when there is no
                    // saved file or loading fails.
                    object tST = LoadModalDetails(SQLform, sXMLFileName);

                    if (tST != null)
                        SQLform = tST as SQLArchive;
                    else
                        SQLform = new SQLArchive(SQLArchive.SQLTYPE.MSSQL, false);

                    // m_ResourceList must contain an ENetwork, or First throws. Every known
                    // computer is then offered to the dialog.
                    SQLform._EntireNetwork = m_ResourceList.First(t => t is ENetwork) as ENetwork;

                    foreach (var item in m_ResourceList.Where(t => t is EComputer))
                    {
                        SQLform._Computers.Add(item as EComputer);
                    }

                    foreach (var item in m_ResourceList.Where(t => t is SQLArchiveServer))
                    {
                        // Instance names go in only once, so two servers on the same instance give
                        // one entry. The second loop adds every server object with no such check.
                        if (SQLform.SQLServers.Contains((item as SQLArchiveServer).ServerInstance) == false)
                        {
                            SQLform.SQLServers.Add((item as SQLArchiveServer).ServerInstance);
                        }
                        bFound = true;
                    }
                    foreach (var item in m_ResourceList.Where(t => t is SQLArchiveServer))
                    {
                        SQLform.PreSQLServers.Add(item as SQLArchiveServer);
                        bFound = true;
                    }


                    // Marks the dialog as taking alarm and event sources when any input item is an
                    // AESource.
                    SQLform.bAESourceInput = items.Any(t=>t is AESource);


                    SQLform._Items = items;
                    DialogResult dr = SQLform.ShowDialog();
                    if (dr == DialogResult.OK)
                    {
                        if (RunningasService == false)
                        {
                            Thread t1 = new Thread(() =>
                            {
                                if (pBar.IsDisposed == false)
                                    pBar.ShowDialog();
                            });

                            t1.Start();
                        }

                        pBar?.SetLabel("Setting up SQL Archive Server...");

                        // The new archiving option builds a tab through SetUpSQLArchiveNEW, and
                        // that tab is started after the loop. The older SetUpSQlArchive returns
                        // nothing here, so nothing is started at the end.
                        if (ExpertConfiguration.Options.UseNewArchiving)
                        {
                            pBar?.SetLabel("Setting up new SQL Archive Server...");
                            archivetab = SetUpSQLArchiveNEW(SQLform, items,null);

                            bContinue = false;
                        }
                        else
                        {
                            SetUpSQlArchive(SQLform, items, pBar);
                            bContinue = false;
                        }
                    
                    }
                    else if (dr == DialogResult.Cancel)
                    {
                        pBar?.Close();
                        return;
                    }

                    else
                    {
                        bContinue = true;
                        continue;
                    }

                    // Reached only after OK, because Cancel returns and other results continue.
                    // The settings are therefore saved only when the dialog was accepted.
                    SaveModalDetails(SQLform, sXMLFileName);
                }

                else if (MySQLUsed)
                {
                    // MySQL follows the Microsoft SQL Server flow with its own settings file,
                    // default form type and server class. It also closes the form after saving.
                    sXMLFileName = "SQLArchiveMySQL.xml";

                    SQLform = new SQLArchive();
                    object tST = LoadModalDetails(SQLform, sXMLFileName);

                    if (tST != null)
                        SQLform = tST as SQLArchive;
                    else
                        SQLform = new SQLArchive(SQLArchive.SQLTYPE.MySQL, false);

                    SQLform._EntireNetwork = m_ResourceList.First(t => t is ENetwork) as ENetwork;

                    foreach (var item in m_ResourceList.Where(t => t is EComputer))
                    {
                        SQLform._Computers.Add(item as EComputer);
                    }

                    foreach (var item in m_ResourceList.Where(t => t is MYSQLArchiveServer))
                    {
                        if (SQLform.SQLServers.Contains((item as MYSQLArchiveServer).ServerInstance) == false)
                        {
                            SQLform.SQLServers.Add((item as MYSQLArchiveServer).ServerInstance);
                        }

                        bFound = true;
                    }
                    foreach (var item in m_ResourceList.Where(t => t is MYSQLArchiveServer))
                    {
                        SQLform.PreSQLServers.Add(item as MYSQLArchiveServer);
                        bFound = true;
                    }

                    SQLform._Items = items;
                    DialogResult dr = SQLform.ShowDialog();
                    if (dr == DialogResult.OK)
                    {
                        if (RunningasService == false)
                        {
                            Thread t1 = new Thread(() =>
                            {
                                if (pBar.IsDisposed == false)
                                    pBar.ShowDialog();
                            });

                            t1.Start();
                        }

                        pBar?.SetLabel("Setting up SQL Archive Server...");

                        if (ExpertConfiguration.Options.UseNewArchiving)
                        {
                            pBar?.SetLabel("Setting up new SQL Archive Server...");
                            archivetab=SetUpSQLArchiveNEW(SQLform, items, pBar);
                            bContinue = false;
                        }
                        else
                        {
                            SetUpSQlArchive(SQLform, items, pBar);
                            bContinue = false;
                        }
                    }
                    
                    else if (dr == DialogResult.Cancel)
                    {
                        pBar?.Close();
                        return;
                    }

                    else
                    {
                        bContinue = true;
                        continue;
                    }

                    SaveModalDetails(SQLform, sXMLFileName);
                    SQLform.Close();
                }

                else if (MongoDBUsed)
                {
                    // MongoDB always starts from a new form, with no saved settings loaded or
                    // stored. The using block disposes the form when the branch ends.
                    using (SQLform = new SQLArchive(SQLArchive.SQLTYPE.MongoDB, false))
                    {
                        SQLform._EntireNetwork = m_ResourceList.First(t => t is ENetwork) as ENetwork;

                        foreach (var item in m_ResourceList.Where(t => t is EComputer))
                        {
                            SQLform._Computers.Add(item as EComputer);
                        }

                        foreach (var item in m_ResourceList.Where(t => t is MongoDBArchiveServer))
                        {
                            if (SQLform.SQLServers.Contains((item as MongoDBArchiveServer).ServerInstance) == false)
                            {
                                SQLform.SQLServers.Add((item as MongoDBArchiveServer).ServerInstance);
                            }

                            bFound = true;
                        }
                        foreach (var item in m_ResourceList.Where(t => t is MongoDBArchiveServer))
                        {
                            SQLform.PreSQLServers.Add(item as MongoDBArchiveServer);
                            bFound = true;
                        }

                        SQLform._Items = items;
                        DialogResult dr = SQLform.ShowDialog();
                        if (dr == DialogResult.OK)
                        {
                            if (RunningasService == false)
                            {
                                Thread t1 = new Thread(() =>
                                {
                                    if (pBar.IsDisposed == false)
                                        pBar.ShowDialog();
                                });

                                t1.Start();
                            }

                            pBar?.SetLabel("Setting up SQL Archive Server...");

                            
                                if (ExpertConfiguration.Options.UseNewArchiving)
                                {
                                    pBar?.SetLabel("Setting up new SQL Archive Server...");

                                    archivetab = SetUpSQLArchiveNEW(SQLform, items,pBar);

                                    bContinue = false;
                                }
                                else
                                {
                                    SetUpSQlArchive(SQLform, items, pBar);
                                    bContinue = false;
                                }

                            
                            
                        }

                        else if (dr == DialogResult.Cancel)
                        {
                            pBar?.Close();
                            return;
                        }

                        else
                        {
                            bContinue = true;
                            continue;
                        }
                    }
                }

                else if (SQLiteUsed)
                {
                    // SQLite repeats the MySQL flow with its own settings file, form type and
                    // server class.
                    sXMLFileName = "SQLArchiveSQLITE.xml";

                    SQLform = new SQLArchive();
                    object tST = LoadModalDetails(SQLform, sXMLFileName);

                    if (tST != null)
                        SQLform = tST as SQLArchive;
                    else
                        SQLform = new SQLArchive(SQLArchive.SQLTYPE.SQLITE, false);

                    SQLform._EntireNetwork = m_ResourceList.First(t => t is ENetwork) as ENetwork;

                    foreach (var item in m_ResourceList.Where(t => t is EComputer))
                    {
                        SQLform._Computers.Add(item as EComputer);
                    }

                    foreach (var item in m_ResourceList.Where(t => t is SQLiteArchiveServer))
                    {
                        if (SQLform.SQLServers.Contains((item as SQLiteArchiveServer).ServerInstance) == false)
                        {
                            SQLform.SQLServers.Add((item as SQLiteArchiveServer).ServerInstance);
                        }

                        bFound = true;
                    }
                    foreach (var item in m_ResourceList.Where(t => t is SQLiteArchiveServer))
                    {
                        SQLform.PreSQLServers.Add(item as SQLiteArchiveServer);
                        bFound = true;
                    }

                    SQLform._Items = items;
                    DialogResult dr = SQLform.ShowDialog();
                    if (dr == DialogResult.OK)
                    {
                        if (RunningasService == false)
                        {
                            Thread t1 = new Thread(() =>
                            {
                                if (pBar.IsDisposed == false)
                                    pBar.ShowDialog();
                            });

                            t1.Start();
                        }


                        pBar?.SetLabel("Setting up SQL Archive Server...");

                        if (ExpertConfiguration.Options.UseNewArchiving)
                        {
                            pBar?.SetLabel("Setting up new SQL Archive Server...");
                            archivetab = SetUpSQLArchiveNEW(SQLform, items,pBar);
                            bContinue = false;
                        }
                        else
                        {
                            SetUpSQlArchive(SQLform, items, pBar);
                            bContinue = false;
                        }
                    }

                    else if (dr == DialogResult.Cancel)
                    {
                        pBar?.Close();
                        return;
                    }

                    else
                    {
                        bContinue = true;
                        continue;
                    }

                    SaveModalDetails(SQLform, sXMLFileName);
                    SQLform.Close();
                }
            } while (bContinue == true);

            // Runs once the loop ends after an accepted dialog. The tab is started only if a setup
            // path returned one, then the progress window is closed.
            pBar?.SetLabel("Starting archive server...");
            archivetab?.Start();

            pBar?.Close();

        }

        /// <summary>
        /// Reads a saved dialog from the Dialogs folder under the settings folder and returns the
        /// deserialised object. It returns null when the file is missing or when reading fails; the
        /// exception is logged, not thrown. Callers cast the result back to the dialog type.
        /// </summary>
        private object LoadModalDetails(object _Modal,string sXMLFileName)
        {
            // The serializer is built for the runtime type of the object passed in, so the object
            // is needed only for its type.
            XmlSerializer xmlS = new XmlSerializer(_Modal.GetType());

            try
            {
                // The folder is built by joining the settings path and "\Dialogs" as text before
                // Combine adds the file name. This points at the same Dialogs folder that
                // SaveModalDetails writes to.
                if (File.Exists(Path.Combine(Program.ExpertSettingsFolder + @"\Dialogs", sXMLFileName)))
                {
                    string path = Path.Combine(Program.ExpertSettingsFolder + @"\Dialogs", sXMLFileName);
                    using (XmlReader reader = XmlReader.Create(path))
                    {
                        return xmlS.Deserialize(reader);
                    }
                }
            }
            catch (Exception err)
            {
                LogTrace.WriteError(err);
            }

            return null;
        }

        /// <summary>
        /// Writes the dialog's serialisable state as XML to the given file name in the Dialogs
        /// folder, overwriting any earlier file of that name.
        /// </summary>
        private void SaveModalDetails(object _Modal, string sfilename)
        {

            string folder = Path.Combine(Program.ExpertSettingsFolder, "Dialogs");
            // CreateDirectory does nothing when the folder already exists, so the first save also
            // works on a new install.
            Directory.CreateDirectory(folder);

            XmlSerializer xmlS = new XmlSerializer(_Modal.GetType());

            XDocument xml2 = new XDocument();

            // The writer fills the in-memory XDocument. It must be disposed before Save so the
            // serialised content is complete when the document is written.
            using (XmlWriter writer = xml2.CreateWriter())
            {

                xmlS.Serialize(writer, _Modal);

            }

            // The file name must match the one used with LoadModalDetails, or the saved settings
            // are not found on the next run.
            xml2.Save(Path.Combine(folder, sfilename));
        }
    }
}
