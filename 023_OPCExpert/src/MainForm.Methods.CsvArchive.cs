/*
 * Turns the settings of a CSV archive dialog into a CSVSettings object, registers a
 * CSVBundleServer for it on m_localcomputer and wraps that in a CSVSArchiveServer.
 * CreateCsvArchive goes further and adds virtual items to the first Archive-type tab in
 * m_UAServers. The two NEW variants and SetCsvArchiveServerArchiveTab split the same work, with
 * the polling hand-over done apart from server creation. SetUpSavedCSVArchive rebuilds an archive
 * from a saved file, and GetOpcResourcesFromCsvHeader turns its stored computer, server, branch
 * and item records back into resources and tree nodes. All of these share m_localcomputer.Servers
 * and the AutoAddDatabase field, and each leaves AutoAddDatabase set to the server it built.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ExpertModals;
using Expert_Server_Configuration;
using Resources;
using static Resources.DataTransferEngine;
using Resources.Drivers;
using Resources.Extensions;
using OPCExpert.Properties;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace OPCExpert
{
    partial class MainForm
    {
    /// <summary>
    /// Builds a CSV archive server from the modal's settings, registers its backing CSVBundleServer on
    /// the local computer and adds virtual items for the given items to the first Archive-type
    /// server tab. items must hold at least one element, because items[0] is read to choose the AE
    /// header, and an empty list throws there. The call also throws if no Archive tab exists, since
    /// the tab found is used without a null check.
    /// </summary>
    private Resources.CSVSArchiveServer CreateCsvArchive(CSVArchive CSVModal, List<Resources.EItem> items, CommonInterfaces.Modals.CustomProgressBar pBar = null)
        {
            // When the file is not moved, the path is resolved against the process's current
            // directory by Path.GetFullPath. For example, a current directory of C:\App and a file
            // name of data gives C:\App\Expert CSV Files\data\data: its header data.oea sits in the
            // archive's own folder, where the computer's browse for CSV servers finds it for playback.
            CSVSettings CSVSettings = new CSVSettings
            {
                FilePath = CSVModal.CSVMoveFile
                        ? $"{CSVModal.CSVMoveLocation}\\{CSVModal.CSVFilename}"
                        : $"{Path.GetFullPath("Expert CSV Files")}\\{CSVModal.CSVFilename}\\{CSVModal.CSVFilename}",
                Mode = Mode.Archive,
                ItemTime = CSVModal.ItemTimeChoice,
                FileTime = CSVModal.FileTimeChoice
            };
            // Every progress call uses ?., so passing no bar skips all labels and changes nothing
            // else.
            pBar?.SetLabel("Grabing CSV archive settings...");

            // Get the header format and separator from modal class
            if (items[0] is AESource) CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFileAE);
            else if (CSVModal.bXMLFormat)
            {
                // This branch is only reached when the first item is not an AESource, so AE items
                // never get a custom header even if XML was picked. XML is tested before JSON, so
                // XML wins when both flags are set. The third argument is the only difference from
                // the JSON branch below.
                CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.Custom);
                CSVSettings.HeaderFormat.SetCustomProperties(CSVModal.sSeperator, CSVModal.HeaderFormatList, "xml");
            }
            else if (CSVModal.bJSONFormat)
            {
                CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.Custom);
                CSVSettings.HeaderFormat.SetCustomProperties(CSVModal.sSeperator, CSVModal.HeaderFormatList, "json");
            }
            else CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFile);

            // Output format
            CSVSettings.ExcelFriendlyOutput = CSVModal.bExcelFormat;

            // Stays null unless Excel-friendly output is on; it is handed to the virtual server
            // only in that same case, further down.
            FileManager.HeaderFormats ExcelHeaderForExcelTimeWrite = null;

            if (CSVSettings.ExcelFriendlyOutput)
            {
                ExcelHeaderForExcelTimeWrite = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.Custom);
                // The third argument is a layout string chosen by bOneRowForAllItems, in place of
                // the "xml" or "json" used for the main header.
                ExcelHeaderForExcelTimeWrite.SetCustomProperties(CSVModal.sSeperator, CSVModal.HeaderFormatList, CSVModal.bOneRowForAllItems ? "One row for all items" : "One table per item");
            }

            // Item Time stamp use local time instead of GMT
            CSVSettings.ItemTimeLocal = CSVModal.CSVItemTimeLocal;

            // Use local time in name generation
            CSVSettings.FileNameTimeLocal = CSVModal.CSVFileNameTimeLocal;

            // Sampling mode
            CSVSettings.StartState = EServer.ServerState.Asynchronous;

            // Enable sampling on start
            CSVSettings.bPollValues = !CSVModal.CSVAsynchronous;

            // Both formulas are copied as given; nothing here checks their syntax.
            CSVSettings.FileGeneratorFormula = CSVModal.CustomFileNameFormula;
            CSVSettings.CustomTimeStampFormula = CSVModal.CustomTimeStampFormula;

            // File Creation Choice
            if (CSVModal.CSVCreateNewFile)
            {
                // Only one FileChoice is kept, in this order: new file every time, time limit,
                // size limit, item file searching, then append. For example, with both the
                // time-frame and size-limit boxes set, the result is CreateNewTimeLimit and the
                // size flag is ignored.
                CSVSettings.FileChoice = FileChoices.CreateNewEveryTime;
            }
            else if (CSVModal.CSVCreateTimeFrameLimit)
            {
                CSVSettings.FileChoice = FileChoices.CreateNewTimeLimit;
            }
            else if (CSVModal.CSVCreateMaxSizeLimit)
            {
                CSVSettings.FileChoice = FileChoices.CreateNewSizeLimit;
            }
            else if (CSVModal.CSVUsingItemFiles)
            {
                CSVSettings.FileChoice = FileChoices.UseItemFileSearching;
            }
            else
            {
                CSVSettings.FileChoice = FileChoices.AppendFile;
            }

            // Multiple File Names with Counter
            CSVSettings.bMultipleFileNamesCounter = CSVModal.MultipleFileNamesCounter;

            // Same file name
            CSVSettings.bSameFileName = CSVModal.ChangeFileName;

            // File time formating settings
            CSVSettings.iStartDay = CSVModal.CSVStartDay;
            // These scheduling values are copied whatever FileChoice was picked above; no range
            // checks are made here.
            CSVSettings.iHour = CSVModal.CSVHour;
            CSVSettings.iMinute = CSVModal.CSVMinute;
            CSVSettings.shourdayweekmonth = CSVModal.CSVhourdayweekmonth;

            // The day and time flags are copied side by side with no check that only one of them
            // is set.
            CSVSettings.bSpecifiedTime = CSVModal.CSVSpecifiedTime;
            CSVSettings.bDayChoice = CSVModal.CSVDayChoice;
            CSVSettings.bDayofWeekChoice = CSVModal.CSVDayofWeekChoice;
            CSVSettings.bDaySpecificChoice = CSVModal.CSVDaySpecificChoice;
            CSVSettings.sDayoftheWeekChoice = CSVModal.CSVDayoftheWeekChoice;

            // The time-frame length and size limit are both stored even when the chosen FileChoice
            // uses neither.
            CSVSettings.iTimeFrameLength = CSVModal.CSVTimeFrameLength;
            CSVSettings.iSizeLimit = CSVModal.CSVSizeLimitSize;

            // Item Name format
            if (CSVModal.bAliasBrowsePath)
                CSVSettings.NameFormat = ItemNameFormat.BrowsePath;
            else if (CSVModal.bAliasUserfriendlyName)
                CSVSettings.NameFormat = ItemNameFormat.Userfriendly;
            else CSVSettings.NameFormat = ItemNameFormat.Integer;

            // Archive Total Limit
            CSVSettings.bArchiveTotalLimit = CSVModal.bArchiveTotalLimit;
            // Each total-limit flag is copied together with its value, so a value can be stored
            // while its flag is off.
            CSVSettings.iArchiveTotalLimitValue = CSVModal.iArchiveTotalLimitValue;
            CSVSettings.bArchiveTotalLimitBuffer = CSVModal.bArchiveTotalLimitBuffer;
            CSVSettings.iArchiveTotalLimitLinesValue = CSVModal.iArchiveTotalLimitLinesValue;
            CSVSettings.bArchiveTotalLimitLines = CSVModal.bArchiveTotalLimitLines;

            // General Archive Settings
            // Don't record no values + Language Format for No Value field
            CSVSettings.bNoValueDisplayOther = CSVModal.bNoValueDisplayOther;
            // The no-value and quality settings control what is written in place of a missing
            // value or a quality field.
            CSVSettings.LanguageFormat = CSVModal.LanguageFormat;
            CSVSettings.NoValueDisplayOther = CSVModal.NoValueDisplayOther;
            CSVSettings.bQualityDisplayOther = CSVModal.bQualityDisplayOther;
            CSVSettings.bReadGroupUpdateTime = CSVModal.bGroupTimeStamp;
            CSVSettings.QualityDisplayOther = CSVModal.QualityDisplayOther;
            

            // Creating Real Server Item
            CSVSettings.bItemFileParsing = true;

            // The registration check is by UserFriendlyName alone. If a CSVBundleServer with that
            // name is already registered, this new instance is not added, but the rest of the
            // method still configures and uses it.
            var newServer = new CSVBundleServer(m_localcomputer, CSVModal.CSVFilename, CSVSettings);
            if (!m_localcomputer.Servers.Exists(t => t is CSVBundleServer && (t as CSVBundleServer).UserFriendlyName == newServer.UserFriendlyName))
                m_localcomputer.Servers.Add(newServer);

            // Set after the existence check, so it applies to this new instance whether or not it
            // was added to Servers.
            newServer.EnableOnAdd = true;
            // Copied from the modal onto the server object, not into CSVSettings.
            newServer.RecordExpertDisconnections = CSVModal.RecordExpertDisconnections;

            // After the Add just above, this check holds whether the server was registered or one
            // of that name already existed, so the handler is attached in both cases.
            if (m_localcomputer.Servers.Exists(t => t is CSVBundleServer && (t as CSVBundleServer).UserFriendlyName == newServer.UserFriendlyName))
            {
                // ResourceFormUpdate receives this server's property changes from here on.
                newServer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ResourceFormUpdate);
            }

            // AutoAddDatabase holds only one server, so each archive created here replaces the one
            // set before.
            AutoAddDatabase = newServer;
            // Stamped with local time, not UTC.
            newServer.SetatTime = DateTime.Now;

            // The virtual server is built from the registered server's parent, name and settings,
            // so it shares that server's user-friendly name.
            var newVserver = new CSVSArchiveServer(newServer.Parent, newServer.UserFriendlyName, newServer.Settings);

            // We must disable polling value for pre loading of values.
            bool bDisablePoll = false;
            // bPollValues came from !CSVAsynchronous. It is switched off here before items are
            // added, and bDisablePoll records that it was on so that the archive tab's polling can
            // be switched on once items are in place.
            if (newVserver.Settings.bPollValues)
            {
                newVserver.Settings.bPollValues = false;
                bDisablePoll = true;
            }
            
            // The Excel header built earlier is attached only here, to the virtual server rather
            // than to CSVSettings.
            if (CSVSettings.ExcelFriendlyOutput) newVserver.ExcelHeaderFormat = ExcelHeaderForExcelTimeWrite;

            // A null bar is skipped, as with every label in this method.
            pBar?.SetLabel("Grabing CSV archive items...");
            var virtualitems = new List<EVirtualItem>();
            // The virtual items are built for newVserver from the caller's items.
            virtualitems.AddRange(CreateVirtualCSVItems(newVserver, items));
            // FirstOrDefault takes the first Archive-type tab in the dictionary's key order, so
            // with several Archive tabs only that one receives the items.
            var archivetab = m_UAServers.Keys.ToList().FirstOrDefault(serv => serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive);
            // The null second argument is passed through to AddItems as is.
            archivetab.AddItems(virtualitems, null);

            // Reached only when polling was switched off above. Inside the block bDisablePoll is
            // true, so the stored options and the live virtual server options all get PollServer
            // set, and SampleValues too on the live options.
            if (bDisablePoll) 
            {
                pBar?.SetLabel("Setting up polling for CSV archive server...");
                var options = archivetab.GetVirtualServerOptionsFromFile();
                // Changes the options read from file; SaveServerOptionsToFile below writes the
                // tab's options back.
                options.PollServer = bDisablePoll;
                (archivetab.ServerCreator.VirtualServer.Options as VirtualServerOptions).SampleValues = bDisablePoll;
                (archivetab.ServerCreator.VirtualServer.Options as VirtualServerOptions).PollServer = bDisablePoll;
                // Persists the tab options so the polling setting survives beyond this call.
                archivetab.SaveServerOptionsToFile();
            }
            pBar?.SetLabel("Setting up CSV archive server...");
            // The returned server has bPollValues off whenever the modal asked for polling;
            // polling then runs through the archive tab instead.
            return newVserver;
        }

        /// <summary>
        /// Builds and registers the archive like CreateCsvArchive, but the caller says whether the
        /// source is AE instead of the first item deciding. It creates no virtual items and no
        /// Excel header, leaves bItemFileParsing and the time-frame and day-choice settings unset,
        /// and does nothing to a tab when no Archive tab exists.
        /// </summary>
        private Resources.CSVSArchiveServer CreateCsvArchiveNEWTorrolin(CSVArchive CSVModal, bool aesource)
        {
            // FilePath has one fewer level than in CreateCsvArchive: with current directory C:\App
            // and file name data it is C:\App\Expert CSV Files\data, not ...\data\data.
            CSVSettings CSVSettings = new CSVSettings
            {
                FilePath = CSVModal.CSVMoveFile
                        ? $"{CSVModal.CSVMoveLocation}\\{CSVModal.CSVFilename}"
                        : $"{Path.GetFullPath("Expert CSV Files")}\\{CSVModal.CSVFilename}",
                Mode = Mode.Archive,
                ItemTime = CSVModal.ItemTimeChoice,
                FileTime = CSVModal.FileTimeChoice
            };

            // Get the header format and separator from modal class
            if (aesource) CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFileAE);
            else if (CSVModal.bXMLFormat)
            {
                // As in CreateCsvArchive, XML is checked before JSON, and the aesource flag
                // overrides both.
                CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.Custom);
                CSVSettings.HeaderFormat.SetCustomProperties(CSVModal.sSeperator, CSVModal.HeaderFormatList, "xml");
            }
            else if (CSVModal.bJSONFormat)
            {
                CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.Custom);
                CSVSettings.HeaderFormat.SetCustomProperties(CSVModal.sSeperator, CSVModal.HeaderFormatList, "json");
            }
            else CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFile);

            // Output format
            CSVSettings.ExcelFriendlyOutput = CSVModal.bExcelFormat;

            // Item Time stamp use local time instead of GMT
            CSVSettings.ItemTimeLocal = CSVModal.CSVItemTimeLocal;

            // Use local time in name generation
            CSVSettings.FileNameTimeLocal = CSVModal.CSVFileNameTimeLocal;

            // Sampling mode
            CSVSettings.StartState = EServer.ServerState.Asynchronous;

            // Enable sampling on start
            CSVSettings.bPollValues = !CSVModal.CSVAsynchronous;

            CSVSettings.FileGeneratorFormula = CSVModal.CustomFileNameFormula;
            CSVSettings.CustomTimeStampFormula = CSVModal.CustomTimeStampFormula;

            // File Creation Choice
            if (CSVModal.CSVCreateNewFile)
            {
                // Same order of precedence as in CreateCsvArchive: the first flag set wins.
                CSVSettings.FileChoice = FileChoices.CreateNewEveryTime;
            }
            else if (CSVModal.CSVCreateTimeFrameLimit)
            {
                CSVSettings.FileChoice = FileChoices.CreateNewTimeLimit;
            }
            else if (CSVModal.CSVCreateMaxSizeLimit)
            {
                CSVSettings.FileChoice = FileChoices.CreateNewSizeLimit;
            }
            else if (CSVModal.CSVUsingItemFiles)
            {
                CSVSettings.FileChoice = FileChoices.UseItemFileSearching;
            }
            else
            {
                CSVSettings.FileChoice = FileChoices.AppendFile;
            }

            // Multiple File Names with Counter
            CSVSettings.bMultipleFileNamesCounter = CSVModal.MultipleFileNamesCounter;

            // Same file name
            CSVSettings.bSameFileName = CSVModal.ChangeFileName;

            // File time formating settings
            CSVSettings.iStartDay = CSVModal.CSVStartDay;
            CSVSettings.iHour = CSVModal.CSVHour;
            CSVSettings.iMinute = CSVModal.CSVMinute;
            CSVSettings.shourdayweekmonth = CSVModal.CSVhourdayweekmonth;

            // Only the size limit is copied; iTimeFrameLength, bSpecifiedTime and the day choices
            // keep whatever default CSVSettings has.
            CSVSettings.iSizeLimit = CSVModal.CSVSizeLimitSize;

            // Item Name format
            if (CSVModal.bAliasBrowsePath)
                CSVSettings.NameFormat = ItemNameFormat.BrowsePath;
            else if (CSVModal.bAliasUserfriendlyName)
                CSVSettings.NameFormat = ItemNameFormat.Userfriendly;
            else CSVSettings.NameFormat = ItemNameFormat.Integer;

            // Archive Total Limit
            CSVSettings.bArchiveTotalLimit = CSVModal.bArchiveTotalLimit;
            CSVSettings.iArchiveTotalLimitValue = CSVModal.iArchiveTotalLimitValue;
            CSVSettings.bArchiveTotalLimitBuffer = CSVModal.bArchiveTotalLimitBuffer;
            CSVSettings.iArchiveTotalLimitLinesValue = CSVModal.iArchiveTotalLimitLinesValue;
            CSVSettings.bArchiveTotalLimitLines = CSVModal.bArchiveTotalLimitLines;

            // General Archive Settings
            // Don't record no values + Language Format for No Value field
            CSVSettings.bNoValueDisplayOther = CSVModal.bNoValueDisplayOther;
            CSVSettings.LanguageFormat = CSVModal.LanguageFormat;
            CSVSettings.NoValueDisplayOther = CSVModal.NoValueDisplayOther;
            CSVSettings.bQualityDisplayOther = CSVModal.bQualityDisplayOther;
            CSVSettings.bReadGroupUpdateTime = CSVModal.bGroupTimeStamp;
            CSVSettings.QualityDisplayOther = CSVModal.QualityDisplayOther;


            // Creating Real Server Item
            var newServer = new CSVBundleServer(m_localcomputer, CSVModal.CSVFilename, CSVSettings);
            // Registration is keyed on UserFriendlyName, as in CreateCsvArchive, so an archive
            // with an existing name is configured here but not added to Servers.
            if (!m_localcomputer.Servers.Exists(t => t is CSVBundleServer && (t as CSVBundleServer).UserFriendlyName == newServer.UserFriendlyName))
                m_localcomputer.Servers.Add(newServer);

            newServer.EnableOnAdd = true;
            newServer.RecordExpertDisconnections = CSVModal.RecordExpertDisconnections;

            if (m_localcomputer.Servers.Exists(t => t is CSVBundleServer && (t as CSVBundleServer).UserFriendlyName == newServer.UserFriendlyName))
            {
                newServer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ResourceFormUpdate);
            }

            // Replaces any earlier value of AutoAddDatabase.
            AutoAddDatabase = newServer;
            newServer.SetatTime = DateTime.Now;

            // The virtual server shares the bundle server's name and settings, as in
            // CreateCsvArchive.
            var newVserver = new CSVSArchiveServer(newServer.Parent, newServer.UserFriendlyName, newServer.Settings);

            // We must disable polling value for pre loading of values.
            bool bDisablePoll = false;
            // Same hand-over as in CreateCsvArchive: server polling is turned off and remembered
            // so that tab polling can be turned on.
            if (newVserver.Settings.bPollValues)
            {
                newVserver.Settings.bPollValues = false;
                bDisablePoll = true;
            }

            var virtualitems = new List<EVirtualItem>();
            // Picks the first Archive-type tab in key order, or null when there is none.
            var archivetab = m_UAServers.Keys.ToList().FirstOrDefault(serv => serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive);
            // With no Archive tab, polling stays off on the returned server and no tab options are
            // written.
            if (bDisablePoll && archivetab != null)
            {
                var options = archivetab.GetVirtualServerOptionsFromFile();
                options.PollServer = bDisablePoll;
                (archivetab.ServerCreator.VirtualServer.Options as VirtualServerOptions).SampleValues = bDisablePoll;
                (archivetab.ServerCreator.VirtualServer.Options as VirtualServerOptions).PollServer = bDisablePoll;
                // The tab options are saved only on this path.
                archivetab.SaveServerOptionsToFile();
            }
            // Returned without being added to any tab.
            return newVserver;
        }

        /// <summary>
        /// Builds the same settings as CreateCsvArchiveNEWTorrolin and registers the
        /// CSVBundleServer the same way, but returns as soon as the CSVSArchiveServer exists.
        /// bPollValues is left as the modal set it and no tab is touched;
        /// SetCsvArchiveServerArchiveTab does that polling step on its own.
        /// </summary>
        private Resources.CSVSArchiveServer CreateCsvArchiveNEW(CSVArchive CSVModal, bool aesource)
        {
            // Same path rule as CreateCsvArchiveNEWTorrolin: one folder level under Expert CSV
            // Files when the file is not moved.
            CSVSettings CSVSettings = new CSVSettings
            {
                FilePath = CSVModal.CSVMoveFile
                        ? $"{CSVModal.CSVMoveLocation}\\{CSVModal.CSVFilename}"
                        : $"{Path.GetFullPath("Expert CSV Files")}\\{CSVModal.CSVFilename}",
                Mode = Mode.Archive,
                ItemTime = CSVModal.ItemTimeChoice,
                FileTime = CSVModal.FileTimeChoice
            };

            // Get the header format and separator from modal class
            if (aesource) CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFileAE);
            else if (CSVModal.bXMLFormat)
            {
                // The aesource flag, tested first, takes precedence over the XML and JSON choices.
                CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.Custom);
                CSVSettings.HeaderFormat.SetCustomProperties(CSVModal.sSeperator, CSVModal.HeaderFormatList, "xml");
            }
            else if (CSVModal.bJSONFormat)
            {
                CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.Custom);
                CSVSettings.HeaderFormat.SetCustomProperties(CSVModal.sSeperator, CSVModal.HeaderFormatList, "json");
            }
            else CSVSettings.HeaderFormat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFile);

            // Output format
            CSVSettings.ExcelFriendlyOutput = CSVModal.bExcelFormat;

            // Item Time stamp use local time instead of GMT
            CSVSettings.ItemTimeLocal = CSVModal.CSVItemTimeLocal;

            // Use local time in name generation
            CSVSettings.FileNameTimeLocal = CSVModal.CSVFileNameTimeLocal;

            // Sampling mode
            CSVSettings.StartState = EServer.ServerState.Asynchronous;

            // Enable sampling on start
            CSVSettings.bPollValues = !CSVModal.CSVAsynchronous;

            CSVSettings.FileGeneratorFormula = CSVModal.CustomFileNameFormula;
            CSVSettings.CustomTimeStampFormula = CSVModal.CustomTimeStampFormula;

            // File Creation Choice
            if (CSVModal.CSVCreateNewFile)
            {
                // The first FileChoice flag set wins, in the same order as the other two builders.
                CSVSettings.FileChoice = FileChoices.CreateNewEveryTime;
            }
            else if (CSVModal.CSVCreateTimeFrameLimit)
            {
                CSVSettings.FileChoice = FileChoices.CreateNewTimeLimit;
            }
            else if (CSVModal.CSVCreateMaxSizeLimit)
            {
                CSVSettings.FileChoice = FileChoices.CreateNewSizeLimit;
            }
            else if (CSVModal.CSVUsingItemFiles)
            {
                CSVSettings.FileChoice = FileChoices.UseItemFileSearching;
            }
            else
            {
                CSVSettings.FileChoice = FileChoices.AppendFile;
            }

            // Multiple File Names with Counter
            CSVSettings.bMultipleFileNamesCounter = CSVModal.MultipleFileNamesCounter;

            // Same file name
            CSVSettings.bSameFileName = CSVModal.ChangeFileName;

            // File time formating settings
            CSVSettings.iStartDay = CSVModal.CSVStartDay;
            CSVSettings.iHour = CSVModal.CSVHour;
            CSVSettings.iMinute = CSVModal.CSVMinute;
            CSVSettings.shourdayweekmonth = CSVModal.CSVhourdayweekmonth;

            // As in CreateCsvArchiveNEWTorrolin, the time-frame and day-choice fields are not
            // copied.
            CSVSettings.iSizeLimit = CSVModal.CSVSizeLimitSize;

            // Item Name format
            if (CSVModal.bAliasBrowsePath)
                CSVSettings.NameFormat = ItemNameFormat.BrowsePath;
            else if (CSVModal.bAliasUserfriendlyName)
                CSVSettings.NameFormat = ItemNameFormat.Userfriendly;
            else CSVSettings.NameFormat = ItemNameFormat.Integer;

            // Archive Total Limit
            CSVSettings.bArchiveTotalLimit = CSVModal.bArchiveTotalLimit;
            CSVSettings.iArchiveTotalLimitValue = CSVModal.iArchiveTotalLimitValue;
            CSVSettings.bArchiveTotalLimitBuffer = CSVModal.bArchiveTotalLimitBuffer;
            CSVSettings.iArchiveTotalLimitLinesValue = CSVModal.iArchiveTotalLimitLinesValue;
            CSVSettings.bArchiveTotalLimitLines = CSVModal.bArchiveTotalLimitLines;

            // General Archive Settings
            // Don't record no values + Language Format for No Value field
            CSVSettings.bNoValueDisplayOther = CSVModal.bNoValueDisplayOther;
            CSVSettings.LanguageFormat = CSVModal.LanguageFormat;
            CSVSettings.NoValueDisplayOther = CSVModal.NoValueDisplayOther;
            CSVSettings.bQualityDisplayOther = CSVModal.bQualityDisplayOther;
            CSVSettings.bReadGroupUpdateTime = CSVModal.bGroupTimeStamp;
            CSVSettings.QualityDisplayOther = CSVModal.QualityDisplayOther;


            // Creating Real Server Item
            var newServer = new CSVBundleServer(m_localcomputer, CSVModal.CSVFilename, CSVSettings);
            // A name already registered as a CSVBundleServer keeps its existing entry; the new
            // instance is still configured and returned.
            if (!m_localcomputer.Servers.Exists(t => t is CSVBundleServer && (t as CSVBundleServer).UserFriendlyName == newServer.UserFriendlyName))
                m_localcomputer.Servers.Add(newServer);

            newServer.EnableOnAdd = true;
            newServer.RecordExpertDisconnections = CSVModal.RecordExpertDisconnections;

            if (m_localcomputer.Servers.Exists(t => t is CSVBundleServer && (t as CSVBundleServer).UserFriendlyName == newServer.UserFriendlyName))
            {
                // The check above holds after the Add in both cases, so the handler is always
                // attached here.
                newServer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ResourceFormUpdate);
            }

            // Overwrites any server AutoAddDatabase held before.
            AutoAddDatabase = newServer;
            newServer.SetatTime = DateTime.Now;

            // Polling settings are still as the modal set them when this is returned.
            var newVserver = new CSVSArchiveServer(newServer.Parent, newServer.UserFriendlyName, newServer.Settings);
            return newVserver;
        }
        /// <summary>
        /// Moves polling from the archive server to an archive tab. If Settings.bPollValues is on,
        /// it is cleared, and the tab's stored and live options get PollServer and SampleValues
        /// switched on and saved. A null archivetab falls back to the first Archive-type tab; if
        /// none exists, the server's flag is still cleared and nothing else changes. If polling was
        /// already off, nothing is changed.
        /// </summary>
        private void SetCsvArchiveServerArchiveTab(CSVSArchiveServer archiveServer, ServerTab archivetab)
        {
            // We must disable polling value for pre loading of values.
            bool bDisablePoll = false;
            if (archiveServer.Settings.bPollValues)
            {
                archiveServer.Settings.bPollValues = false;
                bDisablePoll = true;
            }
            var virtualitems = new List<EVirtualItem>();
            if (archivetab == null)
            {
                // The lookup is done even when polling is off, but its result is then used for
                // nothing.
                archivetab = m_UAServers.Keys.ToList().FirstOrDefault(serv => serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive);
            }
            if (bDisablePoll && archivetab != null)
            {
                var options = archivetab.GetVirtualServerOptionsFromFile();
                options.PollServer = bDisablePoll;
                (archivetab.ServerCreator.VirtualServer.Options as VirtualServerOptions).SampleValues = bDisablePoll;
                (archivetab.ServerCreator.VirtualServer.Options as VirtualServerOptions).PollServer = bDisablePoll;
                // Writes the tab's options so that the switch to tab polling is kept.
                archivetab.SaveServerOptionsToFile();
            }
        }
        /// <summary>
        /// Applies the existing aliases to the new items, then hands the key of the last table
        /// entry enumerated to SetAliasStart. For an empty table startValue stays null and
        /// SetAliasStart receives null. archiveserver is not read.
        /// </summary>
        private void PromptForArchiveOption(Dictionary<string, List<string>> existingaliastable, List<EVirtualItem> newvirtualitems, UAServerCreator serverCreator, Resources.EServer archiveserver)
        {

            MatchUpAliasing(existingaliastable, newvirtualitems);
            string startValue = null;
            foreach (var kvp in existingaliastable)
            {
                // Each pass overwrites startValue, so only the final key in the dictionary's
                // enumeration order is kept.
                startValue = kvp.Key;
            }
            serverCreator.SetAliasStart(startValue);
        }

        /// <summary>
        /// Copies aliases from the existing table onto matching new items. Each table value must
        /// hold at least four strings, because indexes 0 to 3 are read, and a shorter list throws.
        /// Index 1 is compared with each destination item's identifier, ignoring case, and on a
        /// match index 0 becomes that item's Alias.
        /// </summary>
        private void MatchUpAliasing(Dictionary<string, List<string>> existingaliastable, List<EVirtualItem> newvirtualitems)
        {
            Dictionary<string, EItem> olditemsdictlookup = new Dictionary<string, EItem>();
            foreach (var virtitem in newvirtualitems)
            {
                // Keys are lowercased, so two destination items whose identifiers differ only in
                // case make Dictionary.Add throw ArgumentException.
                olditemsdictlookup.Add(virtitem.DestinationItem.GetItemIdentifier().ToLower(), virtitem.DestinationItem);
            }
            foreach (var kvp in existingaliastable)
            {
                var alias = kvp.Value[0];
                var oldsid2 = kvp.Value[3];
                var oldsid1 = kvp.Value[2];
                var oldbrowse = kvp.Value[1];
                // For example, an item whose identifier is Dev.Tag1 and an entry whose value is
                // ["T1", "dev.tag1", ...] match here, and the item gets Alias T1.
                if (olditemsdictlookup.ContainsKey(oldbrowse.ToLower()))
                {
                    var eitemthatneedsalias = olditemsdictlookup[oldbrowse.ToLower()];
                    // The alias is written onto the destination EItem object itself, so the change
                    // is visible through every reference to that item.
                    eitemthatneedsalias.Alias = alias;
                }
            }
            newvirtualitems = newvirtualitems.OrderBy(v => v.DestinationItem.Alias).ToList();
        }

        /// <summary>
        /// Rebuilds an archive from a saved settings file. The settings are loaded, the file path
        /// is made extensionless, a CSVBundleServer named after the file is registered, and the
        /// file's header items are recreated and bridged to it. Only the two
        /// multiple-items-per-file header formats are accepted; any other, Custom included, throws
        /// NotImplementedException.
        /// </summary>
        private void SetUpSavedCSVArchive(string sfilename)
        {
            // get sort of the last moment setup of csv
            CSVSettings CSVSettings = CSVBundleServer.LoadCSVOptions(sfilename);
            // Strips the extension, so C:\Data\data.oea becomes C:\Data\data as the archive path.
            CSVSettings.FilePath = Path.ChangeExtension(sfilename, null);

            // Creating Real Server Item
            if (CSVSettings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFile
                || CSVSettings.HeaderFormat.Format == FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFileAE)
            {
                // For C:\Data\data.oea this gives data, which is used as the server name and for
                // the duplicate check.
                var uniqueEServerName = Path.GetFileNameWithoutExtension(sfilename);

                var newServer = new CSVBundleServer(m_localcomputer, uniqueEServerName, CSVSettings);
                // Same name-only check as in the builders: an existing CSVBundleServer of this
                // name stays registered and this instance is not added.
                if (!m_localcomputer.Servers.Exists(t => t is CSVBundleServer && (t as CSVBundleServer).UserFriendlyName == newServer.UserFriendlyName))
                    m_localcomputer.Servers.Add(newServer);

                // Unlike the builders, the handler is attached without checking Servers again.
                newServer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ResourceFormUpdate);

                // AutoAddDatabase now points at the restored server.
                AutoAddDatabase = newServer;
                newServer.SetatTime = DateTime.Now;

                // Extract File and create virtual items again
                var cacheitems = CSVBundleServer.LoadCSVItems(sfilename);
                // Keeps only EItem resources and drops DiagnosticItem ones, so servers and
                // branches in the rebuilt list are left out.
                var items = GetOpcResourcesFromCsvHeader(cacheitems).Where(r => r is EItem && !(r is DiagnosticItem)).Cast<EItem>().ToList();
                // Receives the unregistered instance too when a server of the same name already
                // existed.
                BridgeArchiveItemsToServer(newServer, items);
            }
            else
            {
                throw new NotImplementedException("One file per item is currently not supported by OPC Expert");
            }
        }
        /// <summary>
        /// Turns each saved computer record into resources. For every stored server it reuses a
        /// local server with the same identifier or builds a new one, then collects the server's
        /// resources, its branches and its items into one flat list. Each server also goes through
        /// AddResourceNode.
        /// </summary>
        private List<Resources.Resource> GetOpcResourcesFromCsvHeader(List<Resources.InterProcess.xmlComputer> Cachefilesetup)
        {
            List<Resources.Resource> createdresources = new List<Resources.Resource>();
            // A failure in any record is logged and rethrown, so the caller gets no list at all,
            // not even the part gathered before the failure.
            foreach (Resources.InterProcess.xmlComputer cacheitem in Cachefilesetup)
            {
                try
                {
                    Resources.EServer newserver = null;
                    // Look through all EServers from the current computer to see if they exist
                    foreach (Resources.InterProcess.xmlServer serv in cacheitem.Servers)
                    {
                        // Check if the EServer already exists in the Computer list of servers, create if not
                        newserver = m_localcomputer.Servers.FirstOrDefault(s => s.GetIdentifier() == serv.GetIdentifier);
                        if (newserver == null)
                        {
                            newserver = Resources.InterProcess.ResourceTransformations.GetServerFromXmlServer(m_localcomputer, serv);
                        }
                        // now add all child server items to the flattened resource structure
                        createdresources.AddRange(newserver.EnumerateResources());
                        // Now create branches for the server as we will not add them as they will be added by items, will not add full data structure otherwise.
                        // branches and thier names, descriptions
                        foreach (Resources.InterProcess.xmlBranch branch in serv.Branches)
                        {
                            // createdresources is passed in together with the server and branch.
                            Resources.EBranch out_branch = Resources.InterProcess.ResourceTransformations.CreateChildResources(newserver, branch, createdresources);
                            // A reused server may already hold a branch with the same identifier,
                            // which is kept.
                            if (!newserver.Branches.ContainsKey(out_branch.GetIdentifier()))
                                newserver.Branches.Add(out_branch.GetIdentifier(), out_branch);
                        }

                        // items and thier data values
                        foreach (Resources.InterProcess.xmlItem item in serv.Items)
                        {
                            // Each stored item is rebuilt against newserver and added to the list;
                            // nothing here checks for duplicates.
                            var xmlitem = Resources.InterProcess.ResourceTransformations.GetItemFromXmlItem(newserver, item);

                            createdresources.Add(xmlitem);
                        }

                        // A tree node is added only when AddResourceNode returns true.
                        if (AddResourceNode(newserver)) AddTreeNode(newserver);
                    }
                }
                catch (Exception err)
                {
                    // cacheitem.ToString() and the full exception text go into the log before the
                    // rethrow.
                    Debugging.LogTrace.WriteError($"An error occurred in GetOpcResoucesFromCsvHeader() cacheitem: {cacheitem.ToString()}. Error: {err.ToString()}");
                    // throw; without an argument keeps the original stack trace.
                    throw;
                }
            }

            // May hold servers, branches and items together; SetUpSavedCSVArchive filters it down
            // to plain items.
            return createdresources;
        }
    }
}
