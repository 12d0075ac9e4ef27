/*
 * Handles the forward tab's context-menu and settings commands. The column menu turns one update
 * member on or off for every UA item in the virtual list: the clicked column's index is read from
 * the menu's Tag and mapped through ColumnSetup to a property name. Editing settings works on the
 * first store-and-forward entry, or on the CSV archive server when there are none. Dialog state
 * for the SQL Server archive is stored as XML in a Dialogs folder beside the assembly. Applying
 * changed settings always stops the server, stores the new settings, then starts it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml;
using System.Reflection;

using ServerOptionsViewer;
using Expert_Server_Configuration;
using Resources;
using Resources.InterProcess;
using Opc.Ua;
using Debugging;
using OPCExpert;

using CommonInterfaces;
using static CommonInterfaces.Utilities;
using Resources.Drivers;
using static Resources.Drivers.FileManager;
using ExpertModals;

namespace UAForwardTab
{
    public partial class UAForwardTab : UserControl, ServerTab
    {
        #region Control Events

        /// <summary>
        /// Uses the column index that must already be boxed as an int in columnrightclickmenu.Tag.
        /// Only entries of m_virtualItemList that are Resources.UAItem are changed; other item
        /// types are skipped. Settings is filled in the same order as Items, so entry n of Settings
        /// belongs to item n when both lists go to ChangeUpdatesEnabled. The returned flag is
        /// stored but not acted on.
        /// </summary>
        private void ColumnEnableUpdates_Click(object sender, EventArgs e)
        {
            int index = (int)columnrightclickmenu.Tag;
            ColumnHeader Col = lv_VirtualBridge.Columns[index];

            List<Resources.UAItem> Items = m_virtualItemList.Where(i => i is Resources.UAItem).Cast<Resources.UAItem>().ToList();
            List<ItemInformationStatus> Settings = new List<ItemInformationStatus>(Items.Count);
            foreach (Resources.UAItem item in Items)
            {
                ItemInformation ii = ServerManager.GetItemInformation(item);
                // Flips the flag on the EnabledMembers object returned for this item, then hands
                // that same object on in Settings.
                SetEnabledMember(ii.EnabledMembers, Col, true);
                Settings.Add(ii.EnabledMembers);
            }

            bool _Done = ServerManager.ChangeUpdatesEnabled(Items, Settings);
        }

        /// <summary>
        /// Looks up the Column registered under the header's text, then uses reflection to set the
        /// ItemInformationStatus property whose name is that Column's ItemID. The property must
        /// exist and accept a bool. If GetProperty finds no such name it returns null and SetValue
        /// throws.
        /// </summary>
        private void SetEnabledMember(ItemInformationStatus enabledMembers, ColumnHeader col, bool enable)
        {
            Column _Column = ColumnSetup[col.Text];
            enabledMembers.GetType().GetProperty(_Column.ItemID).SetValue(enabledMembers, enable);
        }


        /// <summary>
        /// Mirror of ColumnEnableUpdates_Click that passes false, so the member chosen by the
        /// clicked column is disabled for every UA item.
        /// </summary>
        private void ColumnDisableUpdates_Click(object sender, EventArgs e)
        {
            int index = (int)columnrightclickmenu.Tag;
            ColumnHeader Col = lv_VirtualBridge.Columns[index];

            List<Resources.UAItem> Items = m_virtualItemList.Where(i => i is Resources.UAItem).Cast<Resources.UAItem>().ToList();
            List<ItemInformationStatus> Settings = new List<ItemInformationStatus>(Items.Count);
            foreach (Resources.UAItem item in Items)
            {
                ItemInformation ii = ServerManager.GetItemInformation(item);
                SetEnabledMember(ii.EnabledMembers, Col, false);
                Settings.Add(ii.EnabledMembers);
            }

            bool _Done = ServerManager.ChangeUpdatesEnabled(Items, Settings);
        }
        /// <summary>
        /// Cancelling the change and setting NewWidth back to the column's current width keeps the
        /// summary list's columns at fixed widths while the user drags a divider.
        /// </summary>
        private void lv_SummaryList_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            e.Cancel = true;
            e.NewWidth = lv_SummaryList.Columns[e.ColumnIndex].Width;
        }
        /// <summary>
        /// With no store-and-forward entries this edits the CSV archive instead. Otherwise only the
        /// first entry GetStoreAndForwards yields is edited, and its key is kept so the entry can
        /// be updated under the same name. Only the MQTT and SQL Server archive cases show a
        /// dialog. The other forward server types fall through without change, so no restart
        /// happens for them.
        /// </summary>
        private void TSMI_editsettings_Click(object sender, EventArgs e)
        {
            if (ServerCreator.GetStoreAndForwards().Count == 0)
                EditCSVArchiveSettings();
            else
            {
                bool bRestartNeeded = false;
                KeyValuePair<string, StoreAndForward> _selectedKVPStoreAndForward = ServerCreator.GetStoreAndForwards().First();
                StoreAndForward _selectedStoreAndForward = _selectedKVPStoreAndForward.Value;            //the remote details 
                string sStoreAndForwardName = _selectedKVPStoreAndForward.Key;
                switch (_selectedStoreAndForward.ForwardServer)
                {
                    case MqttServerPublisher y:
                        {
                            // The dialog is opened on the current publisher. On OK the same
                            // publisher object is updated in place with the options read back from
                            // the dialog.
                            using (AddMqttServer _MqttServer = new AddMqttServer(y,null))
                            {
                                if (_MqttServer.ShowDialog() == DialogResult.OK)
                                {
                                    ServerInfo _sInfo = _MqttServer.GetServerOptions();
                                    EComputer as_computer = _selectedStoreAndForward.ForwardServer.Computer;
                                    (_selectedStoreAndForward.ForwardServer as MqttServerPublisher).UpdateSettings(_sInfo);
                                    bRestartNeeded = true;
                                }
                            }
                        }
                        break;
                    case RestApiServer y:
                        break;

                    // Previously saved dialog state is read from SQLArchiveMSSQL.xml. If the file
                    // is absent or cannot be read, a fresh MSSQL-typed dialog is used. The dialog
                    // is then filled with this server's network (the computer's parent), computer,
                    // SQL instance, the server itself and its items before it is shown.
                    case SQLArchiveServer y:
                        {
                            string sXMLFileName = "SQLArchiveMSSQL.xml";
                            SQLArchive _sqlarchive = new SQLArchive();
                            var _Load_sqlarchive = LoadModalDetails(_sqlarchive, sXMLFileName);
                            if (_Load_sqlarchive != null)
                                _sqlarchive = (SQLArchive)_Load_sqlarchive;
                            else
                                _sqlarchive = new SQLArchive(SQLArchive.SQLTYPE.MSSQL, false);

                            //Setup Dialog with the current network, computer and server
                            _sqlarchive._EntireNetwork = ((Resource)y.Computer).Parent as Resources.ENetwork;
                            _sqlarchive._Computers.Add(y.Computer);
                            _sqlarchive.SQLServers.Add(y.ServerInstance);
                            _sqlarchive.PreSQLServers.Add(y);
                            _sqlarchive._Items = y.Items.Values.ToList();
                            DialogResult modaldialogresult = _sqlarchive.ShowDialog();
                            if (modaldialogresult == System.Windows.Forms.DialogResult.OK)
                            {
                                // On OK a new SQLArchiveServer is built from the chosen server. It
                                // gets the credentials and connects, then its table options are
                                // set from the dialog choices.
                                SQLArchiveServer _NewSQLArchiveServer = new SQLArchiveServer(_sqlarchive.m_ChoosenSQLServer.Parent, _sqlarchive.m_ChoosenSQLServer.SQLServerName, _sqlarchive.m_ChoosenSQLServer.DatabaseName, _sqlarchive.m_ChoosenSQLServer.TableName, false);
                                var _credentials = _sqlarchive.m_ChoosenSQLServer.GetCredentials();
                                _NewSQLArchiveServer.SetAuthentication(_credentials.Address, _credentials.Password);
                                _NewSQLArchiveServer.Connect();

                                Dictionary<string, List<string>> _Aliases = _NewSQLArchiveServer.ReturnAliasTable();

                                _NewSQLArchiveServer.SetUpTableOptions(_sqlarchive.m_ChoosenSQLServer.bRealTimeTable, _sqlarchive.m_ChoosenSQLServer.bHistoricalTable, _sqlarchive.m_ChoosenSQLServer.bAliasTable,
                                                                       _sqlarchive.m_ChoosenSQLServer.bHistoricalExcelFriendly,
                                                                        _sqlarchive.m_ChoosenSQLServer.ItemTimeChoice, _sqlarchive.m_ChoosenSQLServer.ItemLocalChoice,
                                                                        _sqlarchive.m_ChoosenSQLServer.ValueColumnSize, _sqlarchive.m_ChoosenSQLServer.bReplaceNullValues, _sqlarchive.m_ChoosenSQLServer.bTimeStampChoiceSource);

                                // The dialog's state is written back, so the next edit starts from
                                // these choices.
                                SaveModalDetails(_sqlarchive, sXMLFileName);
                                
                                bRestartNeeded = true;
                                // Items are carried over from the old forward server under the
                                // same keys. HasItems is set only when at least one item was
                                // copied. The new server then replaces the old one on the entry.
                                foreach (var y1 in _selectedStoreAndForward.ForwardServer.Items)
                                    _NewSQLArchiveServer.Items.Add(y1.Key, y1.Value);

                                if (_NewSQLArchiveServer.Items.Count > 0)
                                    _NewSQLArchiveServer.HasItems = true;
                                _selectedStoreAndForward.ForwardServer = _NewSQLArchiveServer;
                            }
                        }
                        break;

                    case SQLiteArchiveServer y: break;
                    case CSVBundleServer y: break;
                    case MYSQLArchiveServer y: break;
                }

                // The server is stopped before the entry is updated under its original name and
                // started afterwards, so it restarts with the new forward server.
                if (bRestartNeeded)
                {
                    stopToolStripMenuItem_Click(null, null);
                    ServerCreator.UpdateStoreAndForward(_selectedStoreAndForward, sStoreAndForwardName);
                    startToolstripmenuitem_Click(null, null);
                }
            }

        }

        /// <summary>
        /// Fills the CSV dialog with the archive's current file name and items and shows an
        /// example. Only on OK is a completely new CSVSettings built from the dialog's fields and
        /// assigned to the archive server. Cancel leaves the server untouched.
        /// </summary>
        private void EditCSVArchiveSettings()
        {
            CSVSettings _settings = new CSVSettings();
            using (CSVArchive _CSVArchiveDialog = new CSVArchive())
            {
                //Set values from collection
                _CSVArchiveDialog.CSVFilename = CsvArchiveServer.GetOriginalName;
                _CSVArchiveDialog.Items = CsvArchiveServer.Items.Values.ToList();
                _CSVArchiveDialog.DisplayExample();

                if (_CSVArchiveDialog.ShowDialog() == DialogResult.OK)
                {
                        /*****   File Type ******/
                        _settings.FilePath = _CSVArchiveDialog.CSVMoveFile ? _CSVArchiveDialog.CSVMoveLocation + "\\" + _CSVArchiveDialog.CSVFilename : Path.GetFullPath("Expert CSV Files") + "\\" + _CSVArchiveDialog.CSVFilename;
                        // The path set just above uses the move location when CSVMoveFile is set.
                        // For example, a move location of D:\Data and a file name of log.csv give
                        // D:\Data\log.csv. Otherwise the path is the "Expert CSV Files" folder
                        // resolved against the current working directory.
                        _settings.Mode = Mode.Archive;
                        _settings.ItemTime = _CSVArchiveDialog.ItemTimeChoice;
                        _settings.FileTime = _CSVArchiveDialog.FileTimeChoice;

                        // Only the first item is checked. An AE source there forces the AE layout
                        // ahead of the XML and JSON choices, and XML is tested before JSON. An
                        // empty item list yields null from FirstOrDefault, so it falls through to
                        // the dialog's choices.
                        if (CsvArchiveServer.Items.Values.FirstOrDefault() is Resources.AESource) //check if the first one is an AE Source Node
                            _settings.HeaderFormat = new HeaderFormats(HeaderFormats.HeaderFormat.MultipleItemsPerFileAE);
                        else if (_CSVArchiveDialog.bXMLFormat)
                        { _settings.HeaderFormat = new HeaderFormats(HeaderFormats.HeaderFormat.Custom); _settings.HeaderFormat.SetCustomProperties(_CSVArchiveDialog.sSeperator, _CSVArchiveDialog.HeaderFormatList, "xml"); }
                        else if (_CSVArchiveDialog.bJSONFormat)
                        { _settings.HeaderFormat = new HeaderFormats(HeaderFormats.HeaderFormat.Custom); _settings.HeaderFormat.SetCustomProperties(_CSVArchiveDialog.sSeperator, _CSVArchiveDialog.HeaderFormatList, "json"); }
                        else
                            _settings.HeaderFormat = new HeaderFormats(HeaderFormats.HeaderFormat.MultipleItemsPerFile);

                        _settings.ExcelFriendlyOutput = _CSVArchiveDialog.bExcelFormat;
                        HeaderFormats _historicalheaderformat = null;

                        // The Excel-friendly header format is stored on the server's
                        // ExcelHeaderFormat, not in the settings object. It is assigned only when
                        // Excel output is chosen, so turning Excel output off leaves the previous
                        // ExcelHeaderFormat in place.
                        if (_settings.ExcelFriendlyOutput)
                        {
                            _historicalheaderformat = new HeaderFormats(HeaderFormats.HeaderFormat.Custom);
                            _historicalheaderformat.SetCustomProperties(_CSVArchiveDialog.sSeperator, _CSVArchiveDialog.HeaderFormatList, _CSVArchiveDialog.bOneRowForAllItems ? "One row for all items" : "One table per item");
                            CsvArchiveServer.ExcelHeaderFormat = _historicalheaderformat;
                        }
                        _settings.ItemTimeLocal = _CSVArchiveDialog.CSVItemTimeLocal;
                        _settings.FileNameTimeLocal = _CSVArchiveDialog.CSVFileNameTimeLocal;

                        /***** Update Settings ******/
                        _settings.StartState = Resources.EServer.ServerState.Asynchronous;
                        // StartState is always Asynchronous. Polling is switched on whenever the
                        // dialog's asynchronous option is off.
                        _settings.bPollValues = !_CSVArchiveDialog.CSVAsynchronous;

                        /***** File Choice ******/
                        _settings.FileGeneratorFormula = _CSVArchiveDialog.CustomFileNameFormula;
                        _settings.CustomTimeStampFormula = _CSVArchiveDialog.CustomTimeStampFormula;

                        // The first option found set wins, in this order: new file every time,
                        // time limit, size limit, item-file searching. If none is set the file is
                        // overwritten.
                        if (_CSVArchiveDialog.CSVCreateNewFile)
                            _settings.FileChoice = FileChoices.CreateNewEveryTime;
                        else if (_CSVArchiveDialog.CSVCreateTimeFrameLimit)
                            _settings.FileChoice = FileChoices.CreateNewTimeLimit;
                        else if (_CSVArchiveDialog.CSVCreateMaxSizeLimit)
                            _settings.FileChoice = FileChoices.CreateNewSizeLimit;
                        else if (_CSVArchiveDialog.CSVUsingItemFiles)
                            _settings.FileChoice = FileChoices.UseItemFileSearching;
                        else
                            _settings.FileChoice = FileChoices.OverwriteFile;

                        _settings.bMultipleFileNamesCounter = _CSVArchiveDialog.MultipleFileNamesCounter;
                        _settings.bSameFileName = _CSVArchiveDialog.ChangeFileName;
                        _settings.iStartDay = _CSVArchiveDialog.CSVStartDay;
                        _settings.iHour = _CSVArchiveDialog.CSVHour;
                        _settings.iMinute = _CSVArchiveDialog.CSVMinute;
                        _settings.shourdayweekmonth = _CSVArchiveDialog.CSVhourdayweekmonth;
                        _settings.bSpecifiedTime = _CSVArchiveDialog.CSVSpecifiedTime;
                        _settings.bDayChoice = _CSVArchiveDialog.CSVDayChoice;
                        _settings.bDayofWeekChoice = _CSVArchiveDialog.CSVDayofWeekChoice;
                        _settings.bDaySpecificChoice = _CSVArchiveDialog.CSVDaySpecificChoice;
                        _settings.sDayoftheWeekChoice = _CSVArchiveDialog.CSVDayoftheWeekChoice;
                        _settings.iTimeFrameLength = _CSVArchiveDialog.CSVTimeFrameLength;
                        _settings.iSizeLimit = _CSVArchiveDialog.CSVSizeLimitSize;

                        // Browse path takes precedence over the user-friendly name. With neither
                        // selected, items are named by integer.
                        if (_CSVArchiveDialog.bAliasBrowsePath)
                            _settings.NameFormat = ItemNameFormat.BrowsePath;
                        else if (_CSVArchiveDialog.bAliasUserfriendlyName)
                            _settings.NameFormat = ItemNameFormat.Userfriendly;
                        else
                            _settings.NameFormat = ItemNameFormat.Integer;

                        _settings.bArchiveTotalLimit = _CSVArchiveDialog.bArchiveTotalLimit;
                        _settings.iArchiveTotalLimitValue = _CSVArchiveDialog.iArchiveTotalLimitValue;
                        _settings.bArchiveTotalLimitBuffer = _CSVArchiveDialog.bArchiveTotalLimitBuffer;
                        _settings.iArchiveTotalLimitLinesValue = _CSVArchiveDialog.iArchiveTotalLimitLinesValue;
                        _settings.bArchiveTotalLimitLines = _CSVArchiveDialog.bArchiveTotalLimitLines;
                        _settings.bNoValueDisplayOther = _CSVArchiveDialog.bNoValueDisplayOther;
                        _settings.LanguageFormat = _CSVArchiveDialog.LanguageFormat;
                        _settings.NoValueDisplayOther = _CSVArchiveDialog.NoValueDisplayOther;
                        _settings.bQualityDisplayOther = _CSVArchiveDialog.bQualityDisplayOther;
                        _settings.bReadGroupUpdateTime = _CSVArchiveDialog.bGroupTimeStamp;
                        _settings.QualityDisplayOther = _CSVArchiveDialog.QualityDisplayOther;
                        // Item file parsing is always enabled here, whatever the dialog shows.
                        _settings.bItemFileParsing = true;
                        CsvArchiveServer.Settings = _settings;

                            // Stopping before saving and starting afterwards makes the restarted
                            // server read the options just written.
                            stopToolStripMenuItem_Click(null, null);
                            SaveServerOptionsToFile();
                            startToolstripmenuitem_Click(null, null);
                }
            }
        }

        /// <summary>
        /// The serializer is built from the runtime type of the passed instance, so the caller must
        /// cast the result back to that type. The file is looked up in a Dialogs folder beside the
        /// executing assembly. It returns the deserialized object, or null when the file does not
        /// exist or when any step throws; thrown errors are logged.
        /// </summary>
        private object LoadModalDetails(object _Modal, string sXMLFileName)
        {
            XmlSerializer deserializer = new XmlSerializer(_Modal.GetType());
            try
            {
                // CodeBase is a file URI. UnescapeDataString turns escapes such as %20 back into
                // spaces, and GetDirectoryName drops the assembly's file name so only its folder
                // remains.
                string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                path = Path.GetDirectoryName(path);
                if (File.Exists(Path.Combine(path + @"\Dialogs", sXMLFileName)))
                {
                    string sPath = Path.Combine(path + @"\Dialogs", sXMLFileName);
                    using (XmlReader reader = XmlReader.Create(sPath))
                    {
                        var return_reader = deserializer.Deserialize(reader);
                        return return_reader;
                    }
                }
            }
            catch (Exception e) { LogTrace.WriteError(e); }
            return null;
        }

        /// <summary>
        /// Writes the dialog object as XML to the Dialogs folder beside the assembly, overwriting
        /// any earlier file of that name. The folder must already exist. Nothing here catches
        /// errors, so a failure to write propagates to the caller.
        /// </summary>
        private void SaveModalDetails(object _Modal, string sfilename)
        {
            string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            path = Path.GetDirectoryName(path);
            var dialogsdir = Path.Combine(path, "Dialogs");

            XmlSerializer serializer = new XmlSerializer(_Modal.GetType());

            // The serializer's output becomes the document's root element through the writer, so
            // no wrapper element is added around it.
            XDocument doc = new XDocument(); // <-- note, no outer element

            using (XmlWriter writer = doc.CreateWriter())
                serializer.Serialize(writer, _Modal);

            doc.Save(Path.Combine(dialogsdir, sfilename));
        }
        #endregion

        /// <summary>
        /// Designer-created components are disposed only when disposing is true, that is, on an
        /// explicit Dispose and not during finalization. The base control is always disposed
        /// afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
