using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace OPCExpert
{
    // COMMAND-LINE
    //-------------------------------------------
    //OPC Expert has several command-line options such as for controlling its operation as a server for clients.
    //These are options can be configured in multiple ways:
    //    -Choosing “Start OPC Expert” in the Windows Start menu
    //    -Using the “Run” command accessible in Window’s Start menu
    //
    //General Commands
    //Displays servers with their description before their identifer.
    //       /DescriptionFirst /dFirst
    //Run COM DA server InProc.
    //       /Embedding
    //OPC Expert shows this message box.
    //Note: OPC Expert will show this message box if it finds this argument anywhere in command-line
    //       /Help
    //Install the mimic server as a COM Server with the arguments provided.
    //       /InstallMimic GUID ProgID SourceProgID InstallType
    //Install PlugIn servers with arguments as below
    //   Default values are
    //-InstallAsService="true"
    //-InstallDaServer="false"
    //-UserName (installed as System by default)
    //-Password (no password by default)
    //Possible PlugIn servers
    //-OPC Expert File UA Server
    //-OPC Expert Modbus Slave UA Server
    //-OPC Expert MQTT UA Broker
    //-OPC Expert PerfMon Server
    //-OPC Expert Rest API UA Server
    //-OPC Expert Simulation Server
    //-OPC Expert UA Server
    //-SelvaRo OPC UA Server
    //Examples:
    //-OPC Expert.exe -InstallPlugIn ServiceName="OPC Expert UA Server"
    //-OPC Expert.exe -InstallPlugIn ServiceName="OPC Expert MQTT UA Broker" InstallAsService="true" InstallDaServer="true" UserName="Admin" Password="ThisIsAdminPassword"
    //       /InstallPlugIn "ServiceName" "InstallAsService" "InstallDaServer" "UserName" "Password"
    //Install the Expert RTD server.
    //       /InstallRTDServer
    //Install the Classic OPC Expert server.
    //       /InstallServer
    //Open OPC Expert with no save file.
    //       /NewFile
    //Do not prompt Administrator, Location and Version warnings to user.
    //       /NoPrompt
    //OPC Expert opens and automatically loads the specified file for its configuration.  If users do not provide this argument OPC Expert will load the file specified in its configuration (.config) file.
    //Note: To use a file in a different folder from OPC Expert, specify a relative path (such as "..\Folder\FileName")  or an absolute path (such as "c:\Folder\FileName)"
    //       /SaveFile FileName
    //Open OPC Expert will open as a service.
    //       /Service
    //Configures Experts server display to show description before their identifer without opening Expert.
    //       /SetDescriptionFirst /SetdFirst
    //individually disables prompts for Administrator, Location and Version warnings respectfully.
    //       /SetNoAdminPrompt /SetNoVersionPrompt /SetNoLocationPrompt
    //Disables prompt Administrator, Location and Version warnings to user without fully opening OPC Expert.
    //       /SetNoPrompt
    //Start OPC Expert GUI in a minimized state.  This feature is useful for installations where the GUI must start, but not take room on desktop.
    //       /StartMinimized
    //Uninstall the mimic COM server with the arguments provided.
    //       /UninstallMimic HostName GUID SourceProgID ServerProgID InstallType
    //Uninstall the PlugIn server using the "ServiceName" argument.
    //Examples:
    //OPC Expert.exe -UnInstallPlugIn "OPC Expert UA Server"
    //OPC Expert.exe -UnInstallPlugIn ServiceName="OPC Expert UA Server
    //        /UninstallPlugIn "ServiceName"
    //Uninstall the Expert RTD server.
    //        /UninstallRTDServer
    //Uninstall the Classic OPC Expert server.
    //        /UninstallServer
    //
    //SnapShot Commands
    //OPC Expert can compare to and XML file in a format that will ignore the same computer name.
    //•	OPC Expert will save the HTML file in addition to the XML file
    //•	OPC Expert cannot use HTML as comparison (baseline) files (as would be used in the CompareXml command)
    //        /Baseline
    //OPC Expert compares the current OPC Snapshot to a reference (baseline) file specified in FileName.
    //•	File must be in OPC Expert's XML format
    //•	To use a file in a different folder from OPC Expert, specify a relative path (such as "..\Folder\FileName")  or an absolute path (such as "c:\Folder\FileName")
    //        /CompareXml <FileName>
    //OPC Expert saves the OPC Snapshot using HTML format
    //•	OPC Expert will save the HTML file in addition to the XML file
    //•	OPC Expert cannot use HTML as comparison (baseline) files (as would be used in the CompareXml command)
    //        /ExportHtml
    //OPC Expert will create an OPC Snapshot for the specified computers
    //•	Separate host names with a space character
    //•	There is no limit on the number of hosts to specify
    //•	OPC Expert will use the specified computer in addition to computers specified with the "HostFile" option
    //        /Hosts <Host1> <Host2>...
    //OPC Expert will create an OPC Snapshot for the computers specified in FileName
    //•	FileName must be a plain-text file
    //•	Each computer (host) name must be on a separate line
    //•	To use a file in a different folder from OPC Expert, specify a relative path (such as "..\Folder\FileName")  or an absolute path (such as "c:\Folder\FileName")
    //        /HostFile <FileName>

    public partial class HTMLForm : Form
    {
        /// <summary>
        /// Both lists are filled in HTMLForm_Load and read by SetTable in insertion order. The
        /// first list becomes the General Commands table and the second the SnapShot Commands
        /// table, one row per entry in that order.
        /// </summary>
        List<_Command> GeneralCommands = new List<_Command>();
        List<_Command> SnapshotCommands = new List<_Command>();
        private WebBrowser webBrowser1;
        /// <summary>
        /// Read on every SetTable call and placed above the help text without escaping, so any
        /// markup in it is rendered.
        /// </summary>
        public string sErrors;

        #region Constructor
        public HTMLForm()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Fills both command lists, then renders the page. SetTable must come after the Add calls,
        /// because a render before them shows only the headings and empty tables.
        /// </summary>
        private void HTMLForm_Load(object sender, EventArgs e)
        {
            // Each entry is a pair of raw HTML fragments. The syntax goes into the first cell and
            // the description into the second, and neither is escaped.
            GeneralCommands.Add(new _Command("/DescriptionFirst /dFirst", "Displays servers with their description before their identifer."));
            GeneralCommands.Add(new _Command("/Embedding", "Run COM DA server InProc."));
            // Environment.NewLine ends up in HTML, where a line break collapses to a space. Only
            // markup such as <br/> starts a new line on the page.
            GeneralCommands.Add(new _Command("/Help", "OPC Expert shows this message box." + Environment.NewLine + "Note: OPC Expert will show this message box if it finds this argument anywhere in command-line"));
            GeneralCommands.Add(new _Command("/InstallMimic GUID ProgID SourceProgID InstallType", "Install the mimic server as a COM Server with the arguments provided."));
            // Markup inside the description is rendered by the browser, so the list items and
            // breaks below set the layout of this cell.
            GeneralCommands.Add(new _Command("/InstallPlugIn \"ServiceName\" \"InstallAsService\" \"InstallDaServer\" \"UserName\" \"Password\"", "Install PlugIn servers with arguments as below<br/><br/>" +
                "Default values are" +
                "<li>InstallAsService=\"true\"</li>" +
                "<li>InstallDaServer=\"false\"</li>" +
                "<li>UserName (installed as System by default) </li>" +
                "<li>Password (no password by default) </li>" +
                "<br/>Possible PlugIn servers<br/>" +
                "<li>OPC Expert File UA Server</li>" +
                "<li>OPC Expert Modbus Slave UA Server</li>" +
                "<li>OPC Expert MQTT UA Broker</li>" +
                "<li>OPC Expert PerfMon Server</li>" +
                "<li>OPC Expert Rest API UA Server</li>" +
                "<li>OPC Expert Simulation Server</li>" +
                "<li>OPC Expert UA Server</li>" +
                "<li>SelvaRo OPC UA Server</li>" +
                "<br/>Examples: <br/>" +
                "<li>OPC Expert.exe -InstallPlugIn ServiceName=\"OPC Expert UA Server\"</li>" +
                "<li>OPC Expert.exe -InstallPlugIn ServiceName=\"OPC Expert MQTT UA Broker\" InstallAsService=\"true\" InstallDaServer=\"true\" UserName=\"Admin\" Password=\"ThisIsAdminPassword\"</li>"));
            GeneralCommands.Add(new _Command("/InstallRTDServer", "Install the Expert RTD server."));
            GeneralCommands.Add(new _Command("/InstallServer", "Install the Classic OPC Expert server."));
            GeneralCommands.Add(new _Command("/NewFile", "Open OPC Expert with no save file."));
            GeneralCommands.Add(new _Command("/NoPrompt", "Do not prompt Administrator, Location and Version warnings to user."));
            GeneralCommands.Add(new _Command("/SaveFile FileName", "OPC Expert opens and automatically loads the specified file for its configuration.  " +
                "If users do not provide this argument OPC Expert will load the file specified in its configuration (.config) file." +
                Environment.NewLine + "Note: To use a file in a different folder from OPC Expert, specify a relative path (such as \"..\\Folder\\FileName\")  or an absolute path (such as \"c:\\Folder\\FileName)\""));
            GeneralCommands.Add(new _Command("/Service", "Open OPC Expert will open as a service."));
            GeneralCommands.Add(new _Command("/SetDescriptionFirst /SetdFirst", "Configures Experts server display to show description before their identifer without opening Expert."));
            GeneralCommands.Add(new _Command("/SetNoAdminPrompt /SetNoVersionPrompt /SetNoLocationPrompt", "individually disables prompts for Administrator, Location and Version warnings respectfully."));
            GeneralCommands.Add(new _Command("/SetNoPrompt", "Disables prompt Administrator, Location and Version warnings to user without fully opening OPC Expert."));
            GeneralCommands.Add(new _Command("/StartMinimized", "Start OPC Expert GUI in a minimized state.  This feature is useful for installations where the GUI must start, but not take room on desktop."));
            GeneralCommands.Add(new _Command("/UninstallMimic HostName GUID SourceProgID ServerProgID InstallType", "Uninstall the mimic COM server with the arguments provided."));
            GeneralCommands.Add(new _Command("/UninstallPlugIn \"ServiceName\"", "Uninstall the PlugIn server using the \"ServiceName\" argument.\nExamples:\r\n" +
                "\r\nOPC Expert.exe -UnInstallPlugIn \"OPC Expert UA Server\"\r\n" +
                "\r\nOPC Expert.exe -UnInstallPlugIn ServiceName=\"OPC Expert UA Server\""));
            GeneralCommands.Add(new _Command("/UninstallRTDServer", "Uninstall the Expert RTD server."));
            GeneralCommands.Add(new _Command("/UninstallServer", "Uninstall the Classic OPC Expert server."));

            // The snapshot commands fill the second table, in the order they are added.
            SnapshotCommands.Add(new _Command("/Baseline", "OPC Expert can compare to and XML file in a format that will ignore the same computer name." +
                "<ul><li>OPC Expert will save the HTML file in addition to the XML file</li><li>OPC Expert cannot use HTML as comparison (baseline) files (as would be used in the CompareXml command</li></ul>"));
            SnapshotCommands.Add(new _Command("/CompareXml <FileName>", "OPC Expert compares the current OPC Snapshot to a reference (baseline) file specified in FileName."
                + "<br /><ul><li>File must be in OPC Expert's XML format</li>" +
                "<li>To use a file in a different folder from OPC Expert, specify a relative path (such as \"..\\Folder\\FileName\")  or an absolute path (such as \"c:\\Folder\\FileName\")</li></ul>"));
            SnapshotCommands.Add(new _Command("/ExportHtml", "OPC Expert saves the OPC Snapshot using HTML format" +
                "<ul><li>OPC Expert will save the HTML file in addition to the XML file</li>" +
                "<li>OPC Expert cannot use HTML as comparison (baseline) files (as would be used in the CompareXml command</li></ul>"));
            // The angle brackets are written as character references so they show as text instead
            // of being read as a tag.
            SnapshotCommands.Add(new _Command("/Hosts &LTHost1&GT &LTHost2&GT...", "OPC Expert will create an OPC Snapshot for the specified computers" +
                "<br /><ul><li>Separate host names with a space character</li>" +
                "<li>There is no limit on the number of hosts to specify</li><li>OPC Expert will use the specified computer in addition to computers specified with the \"HostFile\" option</li></ul>"));
            SnapshotCommands.Add(new _Command("/HostFile <FileName>", "OPC Expert will create an OPC Snapshot for the computers specified in FileName" +
                "<br /><ul><li>FileName must be a plain-text file</li>" +
                "<li>Each computer (host) name must be on a separate line</li><li>To use a file in a different folder from OPC Expert, specify a relative path (such as \"..\\Folder\\FileName\")  or an absolute path (such as \"c:\\Folder\\FileName\")</li></ul>"));
            // Renders only after both lists are complete.
            SetTable();
        }

        /// <summary>
        /// The page is rebuilt from the lists and reloaded on every size change of the browser
        /// control. If this fires before Load, the lists are still empty and only the headings and
        /// empty tables are shown.
        /// </summary>
        private void webBrowser1_SizeChanged(object sender, EventArgs e)
        {
            SetTable();
        }

        /// <summary>
        /// Builds the whole page as one string on each call and hands it to the browser. Nothing is
        /// kept between calls, so the page always reflects the current lists and sErrors.
        /// </summary>
        private void SetTable()
        {
            string sController = @"<!DOCTYPE html>" +
   @"<html>" +
   @"   <head>" +
   @"       <style>" +
   @"           body {background-color:lightgrey;}" +
   @"           h4 { font-family:""Verdana""; font-weight:bold;}" +
   @"           table { font-family:""Verdana"";}" +
   @"           p { font-family:""Verdana"";}" +
   @"           li { font-family:""Verdana"";}" +
   @"       </style>" +
   @"   </head>" +
   @"<body>";

            // Only an exact empty string skips the paragraph. Null passes this test and adds an
            // empty paragraph, because concatenating null yields the empty string.
            if (sErrors != "")
            {
                sController += "<p>" + sErrors + "</p>";
            }
            // Fixed heading and intro, then the opening tag of the first table; its rows follow
            // and the closing tag comes after the loop.
            sController += "<h4>OPC Expert Command-Line Help</h4>" +
                   @"<p>The following describes how to control OPC Expert using command-line arguments.  This enables users to start OPC Expert from the command-line or by using automated Windows batch files.</p>" +
                   @"<h4>General Commands</h4>" +
                   @"<table border=""1"" style=""width:100%"">";

            // One row per command, with the syntax cell first and the description cell second.
            foreach (_Command c in GeneralCommands)
            {
                sController += @"<tr>";
                sController += @" <td>";
                sController += c.sCommand;
                sController += @" </td>";
                sController += @"<td>";
                sController += c.sDescription;
                sController += @"</td>";
                sController += @"</tr>";
            }

            sController += @"</table>" +
                            @"<h4>SnapShot Commands</h4>" +
                            @"<table border=""1"" style=""width:100%"">";

            foreach (_Command c in SnapshotCommands)
            {
                sController += @"<tr>";
                sController += @"<td>";
                sController += c.sCommand;
                sController += @"</td>";
                sController += @"<td>";
                sController += c.sDescription;
                sController += @"</td>";
                sController += @"</tr>";
            }

            sController += "</table>" +
                   @"</body>" +
                   @"</html>";

            // Assigning DocumentText replaces the displayed document with this string.
            webBrowser1.DocumentText = sController;
        }

        /// <summary>
        /// Holds one help row as two strings that are inserted into the page verbatim.
        /// </summary>
        private class _Command
        {
            public string sCommand;
            public string sDescription;

            public _Command(string _sCommand, string _sDescription)
            {
                sCommand = _sCommand;
                sDescription = _sDescription;
            }
        }
    }

}
