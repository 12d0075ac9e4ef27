/*
 * Defines two classes. The first is a small MySQL helper that lazily opens one shared connection
 * from constructor settings and makes sure a four-column text table exists. The second is
 * ExpertAction, a serializable Action that turns a trigger event into whichever responses are
 * switched on. Trigger checks each flag in a fixed order and calls the matching handler. Mail is
 * rendered and sent on a background thread under a lock, sound and file execution run directly,
 * and the other handlers only raise a named property change through OnPropertyChanged for a
 * listener. Create fills MessageToSend with recipients from Recipient and CC, and SendMail later
 * passes it on; ReadXml and WriteXml persist only the enabled options.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Net.Mail;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Trig = CommonInterfaces.TriggerEvent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using CommonInterfaces;
using System.IO;
using System.Xml;
using System.Media;
using System.Xml.Schema;
using System.Xml.Serialization;
using MySqlConnector;

namespace Resources
{
    /// <summary>
    /// Holds connection settings in fields. The constructor replaces host, database, user and
    /// password and then at once ensures a table named "test", so building an instance opens a
    /// connection, and any exception from opening escapes the constructor.
    /// </summary>
    class MySQL
    {
        private string sDatabaseHost = "sql3.freemysqlhosting.net";
        private string sDatabaseUsername = "<username>";
        private string sDatabasePassword = "<password>";
        private int sPortNumber = 3306;

        private string sdatabaseName = "<database>";



        /// <summary>
        /// Changing the name after a connection exists has no effect on it, because IsConnect
        /// builds a connection string only while the connection field is still null.
        /// </summary>
        public string DatabaseName
        {
            get { return sdatabaseName; }
            set { sdatabaseName = value; }
        }

        public string Password
        {
            get ;
            set ;
        }

        /// <summary>
        /// Null until the first IsConnect call; after that, the same object serves every command in
        /// this class.
        /// </summary>
        private MySqlConnection connection = null;

        public MySqlConnection Connection
        {
            get { return connection; }
        }

        /// <summary>
        /// CreateTable runs last, after all four settings are stored, because IsConnect reads them
        /// to build the connection string.
        /// </summary>
        public MySQL(string _DatabaseHost, string _databaseName, string _DatabaseUsername, string _DatabasePassword)
        {
            this.sDatabaseHost = _DatabaseHost;
            this.sdatabaseName = _databaseName;
            this.sDatabaseUsername = _DatabaseUsername;
            this.sDatabasePassword = _DatabasePassword;

            CreateTable("test");

        }


        /// <summary>
        /// Returns false only when no connection exists yet and the database name is null or empty.
        /// Otherwise it creates and opens the connection once. Once the field is set, it returns
        /// true without looking at the connection's state.
        /// </summary>
        public bool IsConnect()
        {
            if (Connection == null)
            {
                if (String.IsNullOrEmpty(sdatabaseName))
                    return false;
                    
                // With host "h", database "d", user "u" and password "p", this yields "server=h;
                // database=d; UID=u; password=p".
                string connstring = string.Format("server={0}; database={1}; UID={2}; password={3}", sDatabaseHost, sdatabaseName, sDatabaseUsername, sDatabasePassword);
                connection = new MySqlConnection(connstring);
                connection.Open();
            }

            return true;
        }

        /// <summary>
        /// Closes the shared connection but leaves the object in the field, so a later IsConnect
        /// will not create a new one.
        /// </summary>
        public void Close()
        {
            connection.Close();
        }


        /// <summary>
        /// Works in two steps: it looks up the table in information_schema, then creates it if no
        /// row came back. Each step swallows its own exceptions, so a failed lookup leads on to a
        /// CREATE attempt, and a failed CREATE leaves no trace.
        /// </summary>
        private void CreateTable(string sTable)
        {
            if (IsConnect())
            {
                bool bTableExists = false;

                try
                {
                    // Schema and table name are bound as parameters below, and LIMIT 1 caps the
                    // result at one row.
                    string query = "SELECT *\r\n" +
                        "                        FROM information_schema.tables\r\n" +
                        "                        WHERE table_schema = @schema\r\n" +
                        "                        AND table_name = @table\r\n" +
                        "                        LIMIT 1;";

                    MySqlCommand check_cmd = new MySqlCommand(query, Connection);
                    check_cmd.Parameters.AddWithValue("@schema", sdatabaseName);
                    check_cmd.Parameters.AddWithValue("@table", sTable);

                    MySqlDataReader check_tables = check_cmd.ExecuteReader();

                    // Reading any row at all marks the table as present.
                    while (check_tables.Read())
                    {
                        string ta = check_tables.GetString(0);
                        bTableExists = true;
                    }
                    check_tables.Close();
                }
                catch (System.Exception ex)
                {
                }

                if (!bTableExists)
                {
                    try
                    {
                        // Identifiers can't be query parameters, so the name is wrapped in
                        // backticks with each inner backtick doubled; for example a`b becomes
                        // `a``b`. Only the item column is NOT NULL.
                        MySqlCommand UserTableCmd = new MySqlCommand("\r\n                    CREATE TABLE `" + sTable.Replace("`", "``") + "` \r\n                    (item VARCHAR(50) NOT NULL,\r\n                    value VARCHAR(100),\r\n                    Timestamp VARCHAR(100),\r\n                    quality VARCHAR(100)) COLLATE='utf8_general_ci' ENGINE=InnoDB;", Connection);
                        UserTableCmd.ExecuteNonQuery();
                    }
                    catch (System.Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads every row of a fixed table as four strings in column order: item, value,
        /// Timestamp, quality.
        /// </summary>
        private void ReadTable(string sTable)
        {
            if (IsConnect())
            {
                string sQueryData = "SELECT item,value,Timestamp,quality FROM testtable";
 
                MySqlCommand cmd = new MySqlCommand(sQueryData, Connection);
                MySqlDataReader Reader = cmd.ExecuteReader();

                while (Reader.Read())
                {
                    string sItemName = Reader.GetString(0);
                    string sValue = Reader.GetString(1);
                    string sTimeStamp = Reader.GetString(2);
                    string sQuality = Reader.GetString(3);
                }
            }
        }

        /// <summary>
        /// Inserts one fixed row of literal values into a fixed table, using the shared connection.
        /// </summary>
        private void InsertIntoTable(string sTable)
        {
            if (IsConnect())
            {
                MySqlCommand insertCommand = new MySqlCommand("\r\n                " +
                                                          "INSERT INTO testtable(item, value, Timestamp, quality) VALUES ('flow', '3.14', '1117', '192')", Connection);
                insertCommand.ExecuteNonQuery();
            }    
          
        }
    }

    /// <summary>
    /// Marked for both binary serialization and XmlSerializer, with root element "Action". Members
    /// tagged NonSerialized or XmlIgnore are skipped by the matching serializer, so Sounds and
    /// MessageToSend survive neither.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Action")]
    public class ExpertAction : Action
    {
        [NonSerialized]
        [XmlIgnore]
        public CommonInterfaces.Sounds Sounds;
        /// <summary>
        /// Created in the constructor as disabled with ArchiveUntilGood; its Enabled flag decides
        /// whether Trigger archives at all, and its Choice decides what TriggerArchive raises.
        /// </summary>
        public Archive XMLArchive;
        /// <summary>
        /// Supplied from outside. SendMail reads its Client and From and overwrites its subject and
        /// Body, so after a send it holds the last rendered message.
        /// </summary>
        [XmlIgnore]
        public CommonInterfaces.Email MailInfo;
        [NonSerialized]
        [XmlIgnore]
        public MailMessage MessageToSend;

        /// <summary>
        /// Items whose Alias names the mail placeholders; the first item also supplies the server
        /// and computer names reported after each send.
        /// </summary>
        [XmlIgnore]
        public List<EItem> items;
        public bool ExecuteFile { get; set; }
        public string FileName { get; set; }
        public bool PlaySound { get; set; }
        public bool ReconnectServer { get; set; }
        public bool AlternateServerConnection { get; set; }
        public bool CSVSnapshot { get; set; }
        public bool WriteOutput { get; set; }
        public string WriteValue { get; set; }
        [XmlIgnore]
        public EItem OutputItem { get; set; }
        public bool CSVSync { get; set; }
        [XmlIgnore]  public EServer CSVServer { get; set; }
        public int iCSVSnapshotWaitAfter { get; set; }
        public bool SendEmail { get; set; }
        /// <summary>
        /// Templates for the mail. SendMail copies them into MailInfo before each send so that
        /// placeholders are filled fresh every time.
        /// </summary>
        public string OriginalBody { get; set; }
        public string OriginalSubject { get; set; }
        public string EmailServer { get; set; }
        public int PortNumber { get; set; }
        public string FromPassword { get; set; }
        public bool UseCredentials { get; set; }
        public bool UseSSl { get; set; }
        public string Recipient { get; set; }
        public string CC { get; set; }
        /// <summary>
        /// Counts send attempts for the log only; it is incremented while oEmailLock is held.
        /// </summary>
        private int iEmailCounter = 0;
        /// <summary>
        /// Serializes SendMail across the threads TriggerMail starts, so concurrent triggers send
        /// one mail at a time and do not interleave edits to the shared MailInfo.
        /// </summary>
        private object oEmailLock = new object();

        /// <summary>
        /// Chains to the list constructor with null items, which then uses the default value of
        /// Sounds.
        /// </summary>
        public ExpertAction()
            : this(null)
        { }
        public ExpertAction(List<EItem> items)
            : this(items, default(CommonInterfaces.Sounds))
        { }

        /// <summary>
        /// Switches mail, sound and file execution off and creates a disabled archive; the other
        /// flags keep the bool default of false.
        /// </summary>
        public ExpertAction(List<EItem> items, CommonInterfaces.Sounds sounds)
        {
            this.items = items;
            this.SendEmail = false;
            this.PlaySound = false;
            this.ExecuteFile = false;
            this.XMLArchive = new Archive(false, ArchiveChoice.ArchiveUntilGood);
            this.Sounds = sounds;
        }

        public void ReloadSounds(CommonInterfaces.Sounds sounds)
        {
            Sounds = sounds;
        }

        /// <summary>
        /// Ignores the Trigger object and handles only the event kind.
        /// </summary>
        public override void Trigger(Trig trig, Trigger thetrigger)
        {
            Trigger(trig);
        }
        /// <summary>
        /// Handlers run in a fixed order: mail, sound, file, archive, reconnect, alternate
        /// connection, CSV snapshot, CSV sync, write output. Mail returns at once because it starts
        /// a thread, but file execution waits for its process, so the handlers after it are delayed
        /// until it returns.
        /// </summary>
        public override void Trigger(Trig trig)
        {
            if (this.SendEmail)
                TriggerMail(trig);

            if (PlaySound)
                TriggerSound(trig);

            if (ExecuteFile)
                TriggerFileExecution(trig);

            if (XMLArchive.Enabled)
                TriggerArchive(trig);

            if (ReconnectServer)
                TriggerReconnectServer(trig);

            if (AlternateServerConnection)
                TriggerAlternateServerConnection(trig);

            if (CSVSnapshot)
                TriggerCSVSnapshot(trig);

            if (CSVSync)
                TriggerCSVSync(trig);

            if (WriteOutput)
                WriteToValue(trig);
        }
        /// <summary>
        /// TriggerCleared is the only case that plays Sounds.Good. Every other value, including
        /// ones not listed, falls into the default group and plays Sounds.Bad.
        /// </summary>
        void TriggerSound(Trig trig)
        {
            SoundPlayer sp = null;
            switch (trig)
            {
                case Trig.NoValueChange:
                case Trig.ValueChange:
                case Trig.ValueChangeEqTo:
                case Trig.ValufeChangeOutOfRange:
                case Trig.Disconnected:
                case Trig.BadQuality:
                case Trig.UncertainQuality:
                default:
                    sp = new SoundPlayer(Sounds.Bad);
                    break;
                case Trig.TriggerCleared:
                    sp = new SoundPlayer(Sounds.Good);
                    break;
            }
            sp.Play();
            // If the player was built over a stream, the stream is moved back to its start. The
            // next trigger builds a new player over the same stream, so it reads the sound from
            // the beginning again.
            if (sp.Stream != null)
                sp.Stream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Logs the current stack trace, then sends on a background thread so the caller does not
        /// wait on SMTP. A background thread also does not keep the process alive. Threads from
        /// quick repeated triggers queue on oEmailLock.
        /// </summary>
        void TriggerMail(Trig trig)
        {
            Debugging.LogTrace.WriteImportantInfo("21090901 - Triggering Mail. Stack Trace: " + System.Environment.StackTrace.ToString());
            Thread t = new Thread(() => SendMail(trig));
            t.IsBackground = true;
            
            t.Start();


        }


        private void SendMail(Trig trig)
        {
            // The lock is taken before the try block, and the finally block always releases it,
            // even when rendering or sending throws.
            Monitor.Enter(oEmailLock);
            
            try
            {

                // The SMTP client is built only once and then reused. Later changes to
                // EmailServer, PortNumber, UseSSl or credentials take effect only if
                // MailInfo.Client is set back to null.
                if (MailInfo.Client == null)
                {
                    MailInfo.Client = new SmtpClient(EmailServer, PortNumber);
                    // Without UseCredentials, default credentials are switched off and none are
                    // set. With it, the From address and FromPassword form the login.
                    if (!UseCredentials)
                    {
                        MailInfo.Client.UseDefaultCredentials = false;
                    }
                    else
                    {
                        MailInfo.Client.Credentials = new NetworkCredential(MailInfo.From.Address, FromPassword);
                    }

                    MailInfo.Client.EnableSsl = UseSSl;
                    MailInfo.Client.DeliveryMethod = SmtpDeliveryMethod.Network;
                }

                // Starting from the templates each time matters: otherwise a placeholder filled
                // for one mail would already be gone in the next.
                MailInfo.subject = OriginalSubject;
                MailInfo.Body = OriginalBody;
                // Fills "<Trigger Reason>" with a short text for each known event. A value not
                // listed leaves the placeholder in the body.
                switch (trig)
                {
                    case Trig.NoValueChange:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "No value change");
                        break;
                    case Trig.ValueChange:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Value change");
                        break;
                    case Trig.ValueChangeEqTo:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Value equal to");
                        break;
                    case Trig.ValufeChangeOutOfRange:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Value out of range");
                        break;
                    case Trig.Disconnected:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Disconnected");
                        break;
                    case Trig.BadQuality:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Bad quality");
                        break;
                    case Trig.UncertainQuality:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "Uncertain quality");
                        break;
                    case Trig.TriggerCleared:
                        MailInfo.Body = MailInfo.Body.Replace("<Trigger Reason>", "All triggers back to good");
                        break;
                }

                // Each item fills placeholders of the form "<Alias.Field>". For alias P1,
                // "<P1.Value>" becomes the item's GetValueAsString text. Only the Name placeholder
                // is also replaced in the subject; every other field is replaced in the body only.
                foreach (EItem item in items)
                {
                    MailInfo.subject = MailInfo.subject.Replace("<" + item.Alias + ".Name>", item.UserFriendlyName);
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Name>", item.UserFriendlyName);
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Path>", item.BrowsePath);
                    // The stored quality is cast to short to build an Opc.Da.Quality, and its
                    // QualityBits name is printed.
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Quality>", new Opc.Da.Quality((short)item.Properties.Quality).QualityBits.ToString());
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Timestamp>", item.Properties.SourceTimestamp.ToString());
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Value>", item.Properties.GetValueAsString());
                    MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Name>", item.Server.UserFriendlyName);
                    // A null ProgID prints as "N/A".
                    if (item.Server.ProgID == null)
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server ProgID>", "N/A");
                    else
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server ProgID>", item.Server.ProgID);
                    // The status query can throw. When it does, the error is logged and both
                    // server time placeholders get "OPC server is not currently operating", unless
                    // one was already filled before the throw.
                    try
                    {

                        // Only OPCServer instances are asked for status; any other server type
                        // prints "N/A" for start time and uptime.
                        if (item.Server is OPCServer)
                        {
                            Opc.Da.ServerStatus ss = ((OPCServer)item.Server).CheckServerStatus();
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Start Time>", ss.StartTime.ToString());
                            // Uptime is now minus the start time as a TimeSpan. A start at 10:00
                            // read at 12:30 on the same day prints "02:30:00".
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Uptime>", (DateTime.Now - ss.StartTime).ToString());
                        }
                        else
                        {
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Start Time>", "N/A");
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Uptime>", "N/A");
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugging.LogTrace.WriteError("Caught an exception in the SendMail(TriggerEvent trig) method. Exception: " + ex.ToString());
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Start Time>", "OPC server is not currently operating");
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".OPC Server Uptime>", "OPC server is not currently operating");
                    }
                    if (item.Server.Computer != null)
                    {
                        try
                        {
                            string ipString = "";
                            foreach (IPAddress ip in item.Server.Computer.IPAddresses)
                            {
                                if (ipString != "")
                                    ipString += ", ";
                                ipString += ip.ToString();
                            }
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer IP Address>", ipString);
                        }
                        catch { }
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Name>", item.Server.Computer.UserFriendlyName);
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Start Time>", item.Server.Computer.StartTime.ToString());
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Uptime>", (DateTime.Now - item.Server.Computer.StartTime).ToString());
                    }
                    else
                    {
                        // With no computer, every computer placeholder becomes "N/A".
                        try
                        {
                            MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer IP Address>", "N/A");
                        }
                        catch { }
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Name>", "N/A");
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Start Time>", "N/A");
                        MailInfo.Body = MailInfo.Body.Replace("<" + item.Alias + ".Computer Uptime>", "N/A");
                    }
                }

                bool bError = false;
                string sError = "";
                ResourceInfo ri = null;

                // An empty item list reports "N/A" for both names; otherwise the first item's
                // server name, and its computer name or "N/A", are used.
                if (items.Count() == 0)
                {
                    ri = new ResourceInfo("N/A", "N/A");
                }
                else
                {
                    ri = new ResourceInfo(items[0].Server.UserFriendlyName, items[0].Server.Computer == null ? "N/A" : items[0].Server.Computer.UserFriendlyName);
                }
                // Source is the runtime type name, so a derived class reports its own name.
                ri.Source = GetType().Name;

                try
                {
                    // Post-increment: the first mail logs count 0, the second logs 1.
                    Debugging.LogTrace.WriteImportantInfo("21090902 - Triggering Mail. Email Count: " + iEmailCounter++.ToString());

                    // Returns an error text and sets bError. The error code is set to this fixed
                    // value whenever the call returns without throwing, whatever bError says.
                    sError = Interfaces.SendEmail(null, MailInfo, MessageToSend, false, out bError);
                    ri.ErrorCode = 0x87000000;
                }
                catch (Exception ex)
                {
                    sError = "Caught an exception in WatchDog.Send(TriggerEvent trig). Exception: " + ex.ToString();
                    // On this path the code comes from the exception's HRESULT. bError is set only
                    // by the SendEmail call, so it keeps its initial false here.
                    ri.ErrorCode = (uint)Marshal.GetHRForException(ex);
                }
                ri.Description = sError;
                ri.Date = DateTime.Now;
                if (bError)
                    ri.MessageLevel = ResourceInfo.Level.Error;
                else
                    ri.MessageLevel = ResourceInfo.Level.Information;

                // Reports the outcome with the ResourceInfo as sender and null event args. This
                // runs on the mail thread while the lock is held, so listeners run there too.
                this.OnPropertyChanged(ri, null); 

            }
            finally
            {
                Monitor.Exit(oEmailLock);
            }
            
        }

        /// <summary>
        /// Runs on the caller's thread. For each listed fault event, it starts FileName, waits for
        /// it to exit, and starts it again while the exit code is nonzero. An exception while
        /// starting or waiting is logged and ends the loop. TriggerCleared and unlisted values do
        /// nothing.
        /// </summary>
        void TriggerFileExecution(Trig trig)
        {
            switch (trig)
            {
                case Trig.NoValueChange:
                case Trig.ValueChange:
                case Trig.ValueChangeEqTo:
                case Trig.ValufeChangeOutOfRange:
                case Trig.Disconnected:
                case Trig.BadQuality:
                case Trig.UncertainQuality:

                    bool bTryAgain = true;
                    bool bStarting = false;
                    do
                    {
                        try
                        {
                            Process proc = new Process();
                            proc.StartInfo.FileName = FileName;
                            proc.Start();
                            bStarting = false;
                            proc.WaitForExit();
                            int iResult = proc.ExitCode;
                            // A nonzero exit code is logged and leads to another start; only exit
                            // code 0 or an exception ends the loop.
                            if (iResult != 0)
                            {
                                bTryAgain = true;
                                Debugging.LogTrace.WriteError("16062101 - There was a problem trying to start the process. Exception: " + iResult.ToString());
                            }
                            else
                                bTryAgain = false;
                        }
                        catch (Exception ex)
                        {
                            Debugging.LogTrace.WriteError("16062102 - There was a problem trying to start the process. StartSucceed: " + bStarting.ToString() + ". Exception: " + ex.ToString());
                            bTryAgain = false;
                        }
                    }
                    while (bTryAgain);
                    break;

                case Trig.TriggerCleared:
                    break;
            }
        }

        /// <summary>
        /// ArchiveUntilGood and ArchiveEverything act the same here: "Archive" for fault events and
        /// "StopArchive" on TriggerCleared. ArchiveUntilOK raises nothing.
        /// </summary>
        void TriggerArchive(Trig trig)
        {
            switch (XMLArchive.Choice)
            {
                case ArchiveChoice.ArchiveUntilGood:
                    switch (trig)
                    {
                        case Trig.NoValueChange:
                        case Trig.ValueChange:
                        case Trig.ValueChangeEqTo:
                        case Trig.ValufeChangeOutOfRange:
                        case Trig.Disconnected:
                        case Trig.BadQuality:
                        case Trig.UncertainQuality:
                                OnPropertyChanged(this, new PropertyChangedEventArgs("Archive"));
                            break;
                        case Trig.TriggerCleared:
                            OnPropertyChanged(this, new PropertyChangedEventArgs("StopArchive"));
                            break;
                    }
                    break;
                case ArchiveChoice.ArchiveUntilOK:
                    break;
                case ArchiveChoice.ArchiveEverything:
                    switch (trig)
                    {
                        case Trig.NoValueChange:
                        case Trig.ValueChange:
                        case Trig.ValueChangeEqTo:
                        case Trig.ValufeChangeOutOfRange:
                        case Trig.Disconnected:
                        case Trig.BadQuality:
                        case Trig.UncertainQuality:
                                OnPropertyChanged(this, new PropertyChangedEventArgs("Archive"));
                            break;
                        case Trig.TriggerCleared:
                            OnPropertyChanged(this, new PropertyChangedEventArgs("StopArchive"));
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// The log call sits in its own try block so that a logging failure can't stop the
        /// notification below. The trigger is written through the error channel.
        /// </summary>
        void TriggerCSVSnapshot(Trig trig)
        {
            try
            {
                Debugging.LogTrace.WriteError("18060105 - Trigger CSV Snapshot: " + trig.ToString());
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("18060106 - There was an exception: " + ex.Message);
            }
            switch (trig)
            {
                case Trig.NoValueChange:
                case Trig.ValueChange:
                case Trig.ValueChangeEqTo:
                case Trig.ValufeChangeOutOfRange:
                case Trig.Disconnected:
                case Trig.BadQuality:
                case Trig.UncertainQuality:
                    // These actions do no work themselves. They only raise a named property change
                    // for a listener (the item's watchdog handler, EItem.Watchdog_PropertyChanged,
                    // does the work), and on TriggerCleared they raise "ItemOkay".
                    OnPropertyChanged(this, new PropertyChangedEventArgs("CSVSnapshot"));
                    break;
                case Trig.TriggerCleared:
                    OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
                    break;
            }
        }

        /// <summary>
        /// Follows the same pattern as the other notifying handlers: "WriteValue" for fault events
        /// and "ItemOkay" on TriggerCleared.
        /// </summary>
        void WriteToValue(Trig trig)
        {
            try
            {
                Debugging.LogTrace.WriteError("18071001 - Trigger CSV Sync: " + trig.ToString());
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("18071002 - There was an exception: " + ex.Message);
            }
            switch (trig)
            {
                case Trig.NoValueChange:
                case Trig.ValueChange:
                case Trig.ValueChangeEqTo:
                case Trig.ValufeChangeOutOfRange:
                case Trig.Disconnected:
                case Trig.BadQuality:
                case Trig.UncertainQuality:
                    OnPropertyChanged(this, new PropertyChangedEventArgs("WriteValue"));
                    break;
                case Trig.TriggerCleared:
                    // Several handlers raise "ItemOkay" on TriggerCleared. With several of these
                    // options on, one cleared event makes listeners see "ItemOkay" once for each
                    // enabled option.
                    OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
                    break;
            }
        }

        /// <summary>
        /// Raises "CSVSync" for fault events and "ItemOkay" on TriggerCleared; it does no syncing
        /// itself.
        /// </summary>
        void TriggerCSVSync(Trig trig)
        {
            try
            {
                Debugging.LogTrace.WriteError("18071001 - Trigger CSV Sync: " + trig.ToString());
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("18071002 - There was an exception: " + ex.Message);
            }
            switch (trig)
            {
                case Trig.NoValueChange:
                case Trig.ValueChange:
                case Trig.ValueChangeEqTo:
                case Trig.ValufeChangeOutOfRange:
                case Trig.Disconnected:
                case Trig.BadQuality:
                case Trig.UncertainQuality:
                    OnPropertyChanged(this, new PropertyChangedEventArgs("CSVSync"));
                    break;
                case Trig.TriggerCleared:
                    OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
                    break;
            }
        }

        /// <summary>
        /// Raises "ReconnectServer" for fault events and "ItemOkay" on TriggerCleared; the
        /// reconnect is left to whoever handles the event.
        /// </summary>
        void TriggerReconnectServer(Trig trig)
        {
            try
            {
                Debugging.LogTrace.WriteError("16061406 - Trigger Reconnect Server: " + trig.ToString());
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("16100301 - There was an exception: " + ex.Message);
            }
            switch (trig)
            {
                case Trig.NoValueChange:
                case Trig.ValueChange:
                case Trig.ValueChangeEqTo:
                case Trig.ValufeChangeOutOfRange:
                case Trig.Disconnected:
                case Trig.BadQuality:
                case Trig.UncertainQuality:
                    OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectServer"));
                    break;
                case Trig.TriggerCleared:
                    OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
                    break;
            }
        }

        /// <summary>
        /// Raises "AlternateServerConnection" for fault events and "ItemOkay" on TriggerCleared.
        /// </summary>
        void TriggerAlternateServerConnection(Trig trig)
        {
            try
            {
                Debugging.LogTrace.WriteError("16061406 - Trigger alternate connection to server: " + trig.ToString());
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("16100301 - There was an exception: " + ex.Message);
            }
            switch (trig)
            {
                case Trig.NoValueChange:
                case Trig.ValueChange:
                case Trig.ValueChangeEqTo:
                case Trig.ValufeChangeOutOfRange:
                case Trig.Disconnected:
                case Trig.BadQuality:
                case Trig.UncertainQuality:
                    OnPropertyChanged(this, new PropertyChangedEventArgs("AlternateServerConnection"));
                    break;
                case Trig.TriggerCleared:
                    OnPropertyChanged(this, new PropertyChangedEventArgs("ItemOkay"));
                    break;
            }
        }

        /// <summary>
        /// Provides no schema and returns null.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Reads child elements of the action one at a time, switching on the element name. Names
        /// that are not listed are passed over by the Read at the end of each pass.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.Read();
            if (reader.IsEmptyElement)
                return;
            while (reader.IsStartElement())
            {
                switch (reader.Name)
                {
                    case "Reconnect":
                        // bool.Parse accepts the "True"/"False" text that WriteXml writes. A
                        // missing Enabled attribute gives null, and parsing null throws.
                        ReconnectServer = bool.Parse(reader.GetAttribute("Enabled"));
                        break;
                    case "AlternateServerConnection":
                        AlternateServerConnection = bool.Parse(reader.GetAttribute("Enabled"));
                        break;
                    case "CSVSnapshot":
                        CSVSnapshot = bool.Parse(reader.GetAttribute("Enabled"));
                        // Waittime is required whenever a CSVSnapshot element is present, because
                        // int.Parse throws on a missing or non-numeric value.
                        iCSVSnapshotWaitAfter = int.Parse(reader.GetAttribute("Waittime"));
                        break;
                    case "ExecuteFile":
                        ExecuteFile = bool.Parse(reader.GetAttribute("Enabled"));
                        FileName = reader.GetAttribute("FileName");
                        break;
                    case "PlaySound":
                        PlaySound = bool.Parse(reader.GetAttribute("Enabled"));
                        break;
                    case "Archive":
                        // Reading of the archive element is left to Archive's own ReadXml.
                        XMLArchive.ReadXml(reader);
                        break;
                    case "Email":
                        throw new NotImplementedException("Email");
                }
                // Moves past the element just handled so that the loop test sees the next node.
                reader.Read();
            }
        }
        /// <summary>
        /// Writes only the options that are enabled. A disabled option is absent from the output,
        /// so reading it back leaves that property at its constructor or earlier value. CSVSync and
        /// WriteOutput are not written here.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Writes the xsi:type attribute so that a reader of the base Action element can tell
            // this concrete type apart.
            writer.WriteAttributeString("xsi", "type", null, "ExpertAction");

            if (ReconnectServer)
            {
                writer.WriteStartElement("Reconnect");
                writer.WriteAttributeString("Enabled", ReconnectServer.ToString());
                writer.WriteEndElement(); // Reconnect
            }
            if (AlternateServerConnection)
            {
                writer.WriteStartElement("AlternateServerConnection");
                writer.WriteAttributeString("Enabled", AlternateServerConnection.ToString());
                writer.WriteEndElement(); // AlternateServerConnection
            }
            if (CSVSnapshot)
            {
                writer.WriteStartElement("CSVSnapshot");
                writer.WriteAttributeString("Enabled", CSVSnapshot.ToString());
                writer.WriteAttributeString("Waittime", iCSVSnapshotWaitAfter.ToString());
                writer.WriteEndElement(); // CSVSnapshot
            }
            if (ExecuteFile)
            {
                writer.WriteStartElement("ExecuteFile");
                writer.WriteAttributeString("Enabled", ExecuteFile.ToString());
                writer.WriteAttributeString("FileName", FileName.ToString());
                writer.WriteEndElement(); // ExecuteFile
            }
            if (PlaySound)
            {
                writer.WriteStartElement("PlaySound");
                writer.WriteAttributeString("Enabled", PlaySound.ToString());
                writer.WriteEndElement(); // PlaySound
            }
            if (XMLArchive.Enabled)
            {
                XMLArchive.WriteXml(writer); // XMLArchive
            }
            if (SendEmail)
            {
                throw new NotImplementedException("SendEmail Action");
            }
        }

        internal override void Create()
        {
            if (SendEmail)
            {
                MessageToSend = new MailMessage();
                foreach (string s1 in Recipient.Split(new char[] { ';' }))
                {
                    if (s1.Trim() != "")
                        MessageToSend.To.Add(s1);
                }
                if (CC.Trim() != "")
                {
                    foreach (string s1 in CC.Split(new char[] { ';' }))
                    {
                        if (s1.Trim() != "")
                            MessageToSend.CC.Add(s1);
                    }
                }
            }
        }

        public override string SerializeToXml()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Delegate shape for a callback that maps an item path to a value.
        /// </summary>
        public delegate object GetValueforItem(string sPath);
    }
}
