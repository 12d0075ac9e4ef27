/*
 * Provides COM-callable functions that read live values from OPC UA servers, write values to them
 * and query their raw or aggregated history, along with a relative-time parser and helpers for
 * known-server CSV lists. Each call turns a computer, server and item path into cached EComputer,
 * UAServer and UAItem objects in one shared list, through TranslatePathToExpert and
 * ReferenceCheck. It then connects through AttemptConnect and reads, writes or history-reads on
 * that server object. GetOptions loads the list separator that splits every multi-value argument,
 * and the licence settings, from an XML settings file, so it has to run before either is relied
 * on. The licence state decides whether live reads and writes are limited to one per second and
 * whether history tables are cut to 100 rows.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Configuration;

using System.Reflection;
using Licensing;
using LicenseManager = Licensing.LicenseManager;
using CommonInterfaces;
using Resources;
using Opc.Ua;
using Resources.InterProcess;
using Debugging;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace ExpertUDF
{
    /// <summary>
    /// COM registration: the fixed Guid is the class id and the ProgId is the name late-bound
    /// callers create it by. AutoDual makes COM generate a dual class interface from the public,
    /// COM-visible members, so the public signatures and return shapes here (object, object[],
    /// object[,]) are what callers see.
    /// </summary>
    [Guid("4406BCEE-003E-4580-995F-F3D6EEF539DC")]
    [ProgId("ExpertUDF.ExpertFunctions")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ExpertFunctions : System.ComponentModel.Component
    {
        private static bool bInitiatedLogging = false;

        /// <summary>
        /// One hour in milliseconds, 3,600,000. LoadAndInitializeLicensing passes it to
        /// LicenseManagerStatic.Initialize as the demo timeout.
        /// </summary>
        private static int m_iDemoTimeOut = (int)TimeSpan.FromHours(1).TotalMilliseconds;

        /// <summary>
        /// Both are loaded by GetOptions from one XML settings file under the install root. Each
        /// stays null until a GetOptions call finds the executable's configuration file, and each
        /// later call that succeeds replaces them.
        /// </summary>
        private OptionsConfiguration OptionsConfigFile;
        private CriticalSettingsConfiguration CriticalSettingsConfigFile;

        /// <summary>
        /// Folder of the loaded assembly, worked out from its CodeBase file URI. GetOptions and
        /// ExpertRaw cut a fixed number of characters off this text to reach the install root, so
        /// its exact form (unescaped, no trailing separator) matters to them.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI. UriBuilder.Path gives its escaped path part, and
                // UnescapeDataString turns sequences such as %20 back into spaces.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                // GetDirectoryName returns null for a root path, and in that case the path itself
                // is returned instead of null.
                if (Path.GetDirectoryName(path) == null) return path;
                return Path.GetDirectoryName(path);
            }
        }

        string sLang = "";

        /// <summary>
        /// Two status codes compared against history updates. In the per-item table layouts of
        /// ExpertRaw and ExpertProcessed, an update whose status equals either of them is skipped
        /// without using up a row.
        /// </summary>
        StatusCode _stopquality = new StatusCode(2147483702u);
        StatusCode _startedquality = new StatusCode(2147483703u);

        /// <summary>
        /// Shared cache of EComputer, UAServer and UAItem objects, filled by ReferenceCheck and
        /// searched by type plus BrowsePath or Url. Nothing here removes entries, so servers and
        /// their connections stay for the life of this object.
        /// </summary>
        List<Resource> m_Resources = new List<Resource>();

        /// <summary>
        /// List separator for every multi-value argument (item paths, write values, format tokens)
        /// and for splitting array text in GetValue. It starts as a comma and GetOptions replaces
        /// it with the configured ExcelSeparator, so calls made before options load split on
        /// commas.
        /// </summary>
        string sSeparator = ",";
        /// <summary>
        /// Path separator handed to Interfaces.TranslatePathToExpert by GetUniqueID. ExpertRaw and
        /// ExpertProcessed pass the same text as a literal instead of this field.
        /// </summary>
        string sUAExpertSeperator = "->";

        private object olock = new object();

        /// <summary>
        /// Throttle timestamps: _LastRead is shared by ExpertRead, ReadItem and ReadItems, and
        /// _LastWrite belongs to WriteValues. Both start at DateTime.MinValue, so the first call
        /// always passes the one-second check.
        /// </summary>
        private DateTime _LastRead = default(DateTime);
        private DateTime _LastWrite = default(DateTime);
        /// <summary>
        /// oReadLock serializes the three read functions, which also share one throttle window.
        /// oWriteLock is separate, so a write can run while a read holds its lock.
        /// </summary>
        private object oReadLock = new object();
        private object oWriteLock = new object();
        /// <summary>
        /// The read and write functions set this true after their first GetOptions call, whether or
        /// not loading worked, because GetOptions swallows errors inside its try. Those functions
        /// never reload options afterwards. The check and history functions call GetOptions on
        /// every call instead.
        /// </summary>
        private bool bGotOptions = false;
        /// <summary>
        /// Cached licence result. Once true it stays true; while it is false, every read or write
        /// call runs IsOPCExpertActivated again, and that reloads licensing each time.
        /// </summary>
        private bool bLicenced = false;
        /// <summary>
        /// Guards ReferenceCheck's look-up-or-create on m_Resources, so two concurrent calls cannot
        /// add the same computer, server or item twice. CheckSpecificConnection and CheckConnection
        /// search the list outside this lock.
        /// </summary>
        private object ReferenceLock = new object();

        public ExpertFunctions()
        {
        }

        #region Private functions

        /// <summary>
        /// Returns the Settings section of the Expert Configuration.xml file in the Settings folder
        /// under the given directory. The argument is the install root that GetOptions derives, not
        /// the process current directory.
        /// </summary>
        private CriticalSettingsConfiguration OpenConfigurationFile(string CurrentDirectory)
        {
            string sSettingsFile = System.IO.Path.Combine(CurrentDirectory, "Settings", "Expert Configuration.xml");
            CriticalSettingsConfiguration openConfigurationFile = ExpertConfiguration.LoadFromFile(sSettingsFile, true).Settings;
            return openConfigurationFile;
        }

        #region Options and Logging

        /// <summary>
        /// Reads the same file as OpenConfigurationFile but returns its Options section. The
        /// filename argument is a directory, which is combined with the Settings folder and the
        /// file name.
        /// </summary>
        private static OptionsConfiguration LoadOptionsConfiguration(string filename)
        {
            string sSettingsFile = System.IO.Path.Combine(filename, "Settings", "Expert Configuration.xml");
            OptionsConfiguration loadOptionsConfiguration = ExpertConfiguration.LoadFromFile(sSettingsFile, true).Options;
            return loadOptionsConfiguration;
        }

        #endregion

        #endregion

        #region Public Functions

        #region DateTime manipulation Functions

        /// <summary>
        /// Turns a date text or a short relative expression into a DateTime, or into its ToString
        /// text when bOutputString is true. A full date is returned as parsed. Otherwise a token
        /// that parses as a date becomes the base and is cut out. The rest is scanned for a base
        /// word (*, t or today, y or yesterday, a weekday) and a signed offset with unit s, m, h,
        /// d, o (months), y or w. Example: "t+30m" gives 00:30 today.
        /// </summary>
        public object ParseTime(string sourceString, bool bOutputString)
        {
            // Any exception that escapes the steps below lands in the catch at the bottom.
            try
            {
                DateTime returntime = DateTime.Now;

                //Test for exact dates first
                try
                {
                    // A text that DateTime.Parse accepts as a whole, in the current culture, wins
                    // outright and skips all relative handling.
                    DateTime exactDate = DateTime.Parse(sourceString);

                    if (bOutputString) return exactDate.ToString();
                    return exactDate;
                }
                catch (Exception ) { }

                try
                {
                    // Splits on single spaces and tries each token as a date. The last token that
                    // parses becomes the base time and is removed from the text, so for "<date>
                    // +2h" only " +2h" is left for the scan below. Tokens that fail to parse are
                    // ignored by the empty catch.
                    string[] input = sourceString.Split(' ');
                    foreach (string ti in input)
                    {
                        try
                        {
                            DateTime dt = DateTime.Parse(ti);
                            returntime = dt;

                            // IndexOf finds the first occurrence of the token anywhere in the
                            // text, even inside another word, and that first occurrence is the one
                            // removed.
                            int index = sourceString.IndexOf(ti);
                            string sValueGathered = index < 0 ? sourceString : sourceString.Remove(index, ti.Length);
                            sourceString = sValueGathered.ToString();
                        }
                        catch (Exception ) { }
                    }
                }
                catch (Exception ) { }

                // Lower-casing lets the keyword matches below accept any capitalization.
                sourceString = sourceString.ToLower();

                string sValue = "";

                // YetToHit turns on at the first + or -. From then on, characters build the
                // numeric offset and its unit instead of base words.
                bool YetToHit = false;

                bool needTime = false;
                bool bMeasurements = false;
                bool start = false;
                bool Today = false;         //today
                bool Yesterday = false;     //yesterday

                bool Sun = false;
                bool Mon = false;
                bool Tue = false;
                bool Wed = false;
                bool Thu = false;
                bool Fri = false;
                bool Sat = false;

                // bMeasurement holds the offset sign (true for +). bMeasuringUnit marks that the
                // number has ended and a unit character was met. dValue keeps the last number that
                // parsed.
                bool bMeasurement = false;
                bool bMeasuringUnit = false;
                double dValue = 0;

                // The offset is encoded as sign, number and unit joined by slashes, such as
                // "-2/hours/", and decoded after the scan.
                string sExtractMeasure = "";
                // Single pass over the text. Cases that end in continue consume the character.
                // Cases that break fall through to the shared code, which appends the character to
                // sValue.
                foreach (char c in sourceString)
                {
                    switch (c)
                    {
                        // An asterisk means now, and it outranks every other base word when the
                        // base is chosen below.
                        case '*':
                            start = true;
                            needTime = true;
                            continue;
                        // 't' is appended here and not in the shared code, so the "sat" check must
                        // happen here too. A lone t selects today. Words starting with t (tue,
                        // thu, today) also set Today at first; the tue and thu cases below clear
                        // it again.
                        case 't':
                            sValue += c.ToString();
                            if (sValue == "sat")
                            {
                                Sat = true;
                                sValue = "";
                            }
                            else if (sValue.Trim() == "t")
                            {
                                Today = true;
                                needTime = true;
                            }
                            continue;
                        // A leading y, with nothing buffered and no sign seen, means yesterday.
                        // After a sign, y falls through and becomes the years unit. Inside a word
                        // it is appended, so words such as today can complete.
                        case 'y':
                            if (YetToHit || sValue.Trim() != "") break;
                            Yesterday = true;
                            needTime = true;
                            continue;
                        // A sign starts the offset and clears the buffered word. + and - differ
                        // only in the sign they record.
                        case '+':
                            YetToHit = true;
                            bMeasurement = true;
                            sValue = "";
                            continue;
                        case '-':
                            YetToHit = true;
                            bMeasurement = false;
                            sValue = "";
                            continue;
                        // A comma has no special meaning and is appended like any other character.
                        case ',':
                            break;
                    }

                    sValue += c.ToString();
                    if (YetToHit)
                    {
                        //Check if the double is parseable
                        double dCanParse = 0;
                        // The number grows one character at a time while the buffer still parses
                        // as a double, for example "3" and then "30". The first character that
                        // breaks parsing is taken as the unit, and after that no more numbers are
                        // read.
                        if (!bMeasuringUnit && double.TryParse(sValue, out dCanParse))
                        {
                            dValue = dCanParse;
                        }
                        else
                        {
                            bMeasuringUnit = true;
                            bMeasurements = true;

                            // The unit is matched from this one character alone. Tracing "-2h":
                            // after 2 parses, "2h" fails, so sValue becomes "h" and the offset
                            // text becomes "-2/hours/". A later character that is also a unit
                            // letter overwrites the offset; any other character leaves it alone.
                            sValue = c.ToString();
                            string sMust = "";
                            if (bMeasurement)
                            {
                                sMust = "+";
                            }
                            else
                            {
                                sMust = "-";
                            }
                            switch (sValue)
                            {
                                case "s":
                                    sExtractMeasure = sMust + dValue + "/seconds/";
                                    break;
                                case "m":
                                    sExtractMeasure = sMust + dValue + "/minutes/";
                                    break;
                                case "h":
                                    sExtractMeasure = sMust + dValue + "/hours/";
                                    break;
                                case "d":
                                    sExtractMeasure = sMust + dValue + "/days/";
                                    break;
                                case "wd":
                                    sExtractMeasure = sMust + dValue + "/weekdays/";
                                    break;
                                case "yd":
                                    sExtractMeasure = sMust + dValue + "/yeardays/";
                                    break;
                                case "o":
                                    sExtractMeasure = sMust + dValue + "/months/";
                                    break;
                                case "y":
                                    sExtractMeasure = sMust + dValue + "/years/";
                                    break;
                                case "w":
                                    sExtractMeasure = sMust + dValue + "/weeks/";
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Before any sign, the buffer is compared with whole day words. On a match
                        // the flag is set and the buffer is cleared, so the next word starts
                        // fresh.
                        switch (sValue)
                        {
                            case "today":
                                Today = true;
                                sValue = "";
                                break;
                            case "yesterday":
                                if (Today) Today = false;
                                Yesterday = true;
                                sValue = "";
                                break;
                            case "sun":
                            case "sunday":
                                Sun = true;
                                sValue = "";
                                break;
                            case "mon":
                            case "monday":
                                Mon = true;
                                sValue = "";
                                break;
                            case "tue":
                            case "tuesday":
                                // Clearing Today undoes what the leading 't' set, so "tue" means
                                // the last Tuesday and not today.
                                Today = false;
                                needTime = false;
                                Tue = true;
                                sValue = "";
                                break;
                            case "wed":
                            case "wednesday":
                                Wed = true;
                                sValue = "";
                                break;
                            case "thu":
                            case "thursday":
                                // Same undo as for tue, needed because thu also starts with t.
                                Today = false;
                                needTime = false;
                                Thu = true;
                                sValue = "";
                                break;
                            case "fri":
                            case "friday":
                                Fri = true;
                                sValue = "";
                                break;
                            case "sat":
                            case "saturday":
                                Sat = true;
                                sValue = "";
                                break;
                        }
                    }
                }
                // The base follows a fixed priority: asterisk, then today, yesterday, then the
                // weekdays from Sunday to Saturday. With none of them, the base stays at now or at
                // the date token found earlier.
                if (start)
                {
                    returntime = DateTime.Now;
                }
                else if (Today)
                {
                    // DateTime.Parse of "0:0" gives midnight at the start of the current local
                    // day.
                    DateTime dtday = DateTime.Parse("0:0");
                    returntime = dtday;
                }
                else if (Yesterday)
                {
                    DateTime dtday = DateTime.Parse("0:0");
                    dtday = dtday.AddDays(-1);
                    returntime = dtday;
                }
                else if (Sun)
                {
                    // Steps back from today's midnight one day at a time and stops on the wanted
                    // weekday. The step comes before the check, so the result is 1 to 7 days back;
                    // "sun" on a Sunday gives the Sunday a week earlier.
                    DateTime dtday = DateTime.Parse("0:0");
                    bool notfound = true;
                    while (notfound)
                    {
                        dtday = dtday.AddDays(-1);
                        if (dtday.DayOfWeek == DayOfWeek.Sunday) notfound = false;
                    }
                    returntime = dtday;
                }
                else if (Mon)
                {
                    DateTime dtday = DateTime.Parse("0:0");
                    bool notfound = true;
                    while (notfound)
                    {
                        dtday = dtday.AddDays(-1);
                        if (dtday.DayOfWeek == DayOfWeek.Monday) notfound = false;
                    }
                    returntime = dtday;
                }
                else if (Tue)
                {
                    DateTime dtday = DateTime.Parse("0:0");
                    bool notfound = true;
                    while (notfound)
                    {
                        dtday = dtday.AddDays(-1);
                        if (dtday.DayOfWeek == DayOfWeek.Tuesday) notfound = false;
                    }
                    returntime = dtday;
                }
                else if (Wed)
                {
                    DateTime dtday = DateTime.Parse("0:0");
                    bool notfound = true;
                    while (notfound)
                    {
                        dtday = dtday.AddDays(-1);
                        if (dtday.DayOfWeek == DayOfWeek.Wednesday) notfound = false;
                    }
                    returntime = dtday;
                }
                else if (Thu)
                {
                    DateTime dtday = DateTime.Parse("0:0");
                    bool notfound = true;
                    while (notfound)
                    {
                        dtday = dtday.AddDays(-1);
                        if (dtday.DayOfWeek == DayOfWeek.Thursday) notfound = false;
                    }
                    returntime = dtday;
                }
                else if (Fri)
                {
                    DateTime dtday = DateTime.Parse("0:0");
                    bool notfound = true;
                    while (notfound)
                    {
                        dtday = dtday.AddDays(-1);
                        if (dtday.DayOfWeek == DayOfWeek.Friday) notfound = false;
                    }
                    returntime = dtday;
                }
                else if (Sat)
                {
                    DateTime dtday = DateTime.Parse("0:0");
                    bool notfound = true;
                    while (notfound)
                    {
                        dtday = dtday.AddDays(-1);
                        if (dtday.DayOfWeek == DayOfWeek.Saturday) notfound = false;
                    }
                    returntime = dtday;
                }
                // Decodes the offset text. Splitting "+30/minutes/" on slashes gives "+30",
                // "minutes" and an empty last part, so the value is +30 and the unit selects the
                // Add call.
                if (bMeasurements)
                {
                    string[] s1 = sExtractMeasure.Split('/');
                    double val = double.Parse(s1[0]);
                    switch (s1[1])
                    {
                        case "seconds":
                            returntime = returntime.AddSeconds(val);
                            break;
                        case "minutes":
                            returntime = returntime.AddMinutes(val);
                            break;
                        case "hours":
                            returntime = returntime.AddHours(val);
                            break;
                        case "days":
                            returntime = returntime.AddDays(val);
                            break;
                        case "weekdays":
                            // weekdays scale by 5 days and yeardays by 365 days per unit.
                            returntime = returntime.AddDays(val * 5);
                            break;
                        case "yeardays":
                            returntime = returntime.AddDays(val * 365);
                            break;
                        case "months":
                            // AddMonths and AddYears take whole numbers, so a value such as 1.5 is
                            // cut to 1.
                            returntime = returntime.AddMonths((int)val);
                            break;
                        case "years":
                            returntime = returntime.AddYears((int)val);
                            break;
                        case "weeks":
                            returntime = returntime.AddDays(val * 7);
                            break;
                    }
                }

                // bOutputString selects the culture-formatted text from DateTime.ToString instead
                // of the DateTime value.
                if (bOutputString) return returntime.ToString();
                return returntime;
            }
            catch (Exception)
            {
                // Failure yields DateTime.MinValue, even when text output was requested.
                return default(DateTime);
            }
        }

        #endregion

        /// <summary>
        /// Simply checks to see if the Excel is functioning and that the Options can be loaded
        /// </summary>
        /// <returns> True </returns>
        public object ExpertUDFCheck()
        {
            // Runs GetOptions and then returns true, whether or not the settings were found.
            GetOptions();
            return true;
        }
        /// <summary>
        /// Returns true without touching options or servers.
        /// </summary>
        public bool ExpertUDFOLDCHECK()
        {
            return true;
        }

        /// <summary>
        /// Reports the licence state without loading options first. If no options are loaded yet
        /// and the registry holds no key, reading the critical settings fails inside
        /// IsOPCExpertActivated and the result is false.
        /// </summary>
        public object ExpertLicCheck()
        {
            return IsOPCExpertActivated();
        }

        /// <summary>
        /// Connects, and on failure rediscovers the server's endpoints and tries once more. With no
        /// endpoints found it falls back to an endpoint built from an empty EndpointConfiguration;
        /// otherwise it uses the first discovered endpoint. Callers read Connected afterwards, and
        /// exceptions from Connect or discovery are not caught here.
        /// </summary>
        private void AttemptConnect(UAServer tempserv)
        {
            tempserv.Connect();
            if (!tempserv.Connected)
            {
                //Connection unsuccessful. Refresh our endpoints and try again...
                tempserv.DiscoverEndPoints(true);
                List<EndpointDescription> ade = tempserv.GetEndpoints();
                if (ade.Count == 0)
                    tempserv.DefaultEndpoint = new ConfiguredEndpoint((ApplicationDescription)null, new EndpointConfiguration());
                else
                    tempserv.DefaultEndpoint = new ConfiguredEndpoint((ConfiguredEndpointCollection)null, ade.FirstOrDefault());
                tempserv.Connect();
            }
        }

        /// <summary>
        /// Checks one named server URL on a host. localhost or this machine's name maps to
        /// Environment.MachineName, and any other host is upper-cased. The pair selects a cached
        /// UAServer; if none exists, ReferenceCheck creates the computer and server with no item.
        /// Returns Connected after at most one AttemptConnect, and exceptions reach the caller.
        /// </summary>
        public bool CheckSpecificConnection(string sHost, string sServer)
        {
            GetOptions();
            // Get the host OPC UA Server object reference without leaving the Excel session
            bool bLocal;
            // The host is lower-cased but MachineName is compared as returned, so whether the
            // machine name matches depends on the case in which it is stored.
            bLocal = sHost.ToLower() == "localhost" || sHost.ToLower() == Environment.MachineName;

            string sInputComputer = sHost;
            sHost = Environment.MachineName;
            if (bLocal)
            {
                sInputComputer = Environment.MachineName;
            }
            else
            {
                sInputComputer = sInputComputer.ToUpper();
            }

            string sServerTemp = sServer;
            // The lookup needs both the URL text and the computer's BrowsePath to match exactly,
            // which is the same key ReferenceCheck uses.
            UAServer _UAServ = m_Resources.FirstOrDefault(x => x is UAServer && (x as UAServer).Url == sServerTemp && (x as UAServer).Computer.BrowsePath == sInputComputer) as UAServer;

            bool bConnected = false;

            if (_UAServ != null)
            {
                //Item exists, do things
                if (!_UAServ.Connected)
                {
                    AttemptConnect(_UAServ);
                }
                bConnected = _UAServ.Connected;
            }
            else
            {
                //Item doesn't exist, create it
                UAItem _UAItem;
                bool bAlreadyExisted;
                // A null item path makes ReferenceCheck create only the computer and server
                // entries.
                ReferenceCheck(sInputComputer, sServerTemp, null, false, out _UAServ, out _UAItem, out bAlreadyExisted);
                AttemptConnect(_UAServ);
                bConnected = _UAServ.Connected;
            }
            return bConnected;
        }

        /// <summary>
        /// Same check against a default server URL built from the host, so callers pass only a
        /// computer name. Any exception shows a message box prefixed with a numeric code and leaves
        /// the result false.
        /// </summary>
        public bool CheckConnection(string sHost)
        {
            string sInputComputer = sHost;
            try
            {
                GetOptions();
                // Get the host OPC UA Server object reference without leaving the Excel session
                bool bLocal;
                bLocal = sHost.ToLower() == "localhost" || sHost.ToLower() == Environment.MachineName;

                sHost = Environment.MachineName;

                if (bLocal)
                {
                    sInputComputer = Environment.MachineName;
                }
                else
                {
                    sInputComputer = sInputComputer.ToUpper();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("24030701 - " + ex.Message);
            }

            bool bConnected = false;
            try
            {
                string sDefaultServer = "opc.tcp://" + sInputComputer + ":57888/OpcExpert";//Just use default server.

                string sServerTemp = sDefaultServer;
                UAServer _UAServ = m_Resources.FirstOrDefault(x => x is UAServer && (x as UAServer).Url == sServerTemp && (x as UAServer).Computer.BrowsePath == sInputComputer) as UAServer;

                if (_UAServ != null)
                {
                    //Item exists, do things
                    if (!_UAServ.Connected)
                    {
                        AttemptConnect(_UAServ);
                    }
                    bConnected = _UAServ.Connected;
                }
                else
                {
                    //Item doesn't exist, create it
                    UAItem _UAItem;
                    bool bAlreadyExisted;

                    ReferenceCheck(sInputComputer, sServerTemp, null, false, out _UAServ, out _UAItem, out bAlreadyExisted);
                    AttemptConnect(_UAServ);
                    bConnected = _UAServ.Connected;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("24030701 - " + ex.Message);
            }
            return bConnected;
        }

        //Read Function
        public object ExpertRead(string sComputer, string sServer, string sItemPath)
        {
            // Returns only the current value of one item. Under the read lock it loads options
            // once and rechecks the licence while unlicensed. An unlicensed caller gets through at
            // most once per second; otherwise it receives a text pointing to ReadItems.
            lock (oReadLock)
            {
                //Get Options File
                if (!bGotOptions)
                {
                    GetOptions();
                    bGotOptions = true;
                }

                if (!bLicenced) bLicenced = IsOPCExpertActivated();
                // When licensed, every call passes. When unlicensed, a call within one second of
                // the previous read by any of the three read functions gets the throttle text.
                if (bLicenced || (DateTime.Now - _LastRead).TotalSeconds > 1)
                {
                    _LastRead = DateTime.Now;
                    bool bReadLock = false;
                    UAServer _UAServ = null;
                    UAItem _UAItem = null;
                    try
                    {
                        bool bAlreadyExisted = false;
                        //Get Unique ID for the below
                        string sUnique = GetUniqueID(sComputer, sServer, sItemPath, out _UAServ, out _UAItem, out bAlreadyExisted);

                        // GetUniqueID has already resolved or created the cached server and item.
                        // The server is reconnected only when it is not connected.
                        if (!_UAServ.Connected)
                        {
                            AttemptConnect(_UAServ);
                        }
                        if (_UAServ.Connected)
                        {
                            // Reads without calling GetItemProperties first, unlike ReadItem and
                            // ReadItems.
                            _UAServ.ReadItems(new List<EItem>() { _UAItem });
                            return _UAItem.Properties.Value;
                        }
                        else
                        {
                            // Failures come back as ordinary text values, so they appear in the
                            // calling cell instead of raising an error.
                            return ("Connection to OPC Expert failed.");
                        }
                    }
                    catch (Exception ex)
                    {
                        return ("Connection to OPC Expert failed. Exception: " + ex.Message);
                    }
                }
                else
                {
                    return ("Too many read requests were made. Use \"ReadItems\" function for multiple items at once.");
                }
            }
        }

        /// <summary>
        /// Reads one item and returns a three-element array: the value, the quality from
        /// GetQuality, and the source timestamp as long time text. Throttling and option loading
        /// work as in ExpertRead.
        /// </summary>
        public object[] ReadItem(string sComputer, string sServer, string sItemPath)
        {
            lock (oReadLock)
            {
                //Get Options File
                if (!bGotOptions)
                {
                    GetOptions();
                    bGotOptions = true;
                }

                if (!bLicenced) bLicenced = IsOPCExpertActivated();
                if (bLicenced || (DateTime.Now - _LastRead).TotalSeconds > 1)
                {
                    _LastRead = DateTime.Now;
                    bool bReadLock = false;
                    UAServer _UAServ = null;
                    UAItem _UAItem = null;
                    try
                    {
                        bool bAlreadyExisted = false;
                        //Get Unique ID for the below
                        string sUnique = GetUniqueID(sComputer, sServer, sItemPath, out _UAServ, out _UAItem, out bAlreadyExisted);

                        if (!_UAServ.Connected)
                        {
                            AttemptConnect(_UAServ);
                        }
                        if (_UAServ.Connected)
                        {
                            // A newly created item first gets its properties from the server;
                            // cached items skip this step.
                            if (!bAlreadyExisted)
                            {
                                _UAServ.GetItemProperties(new List<EItem>() { _UAItem }, false);
                            }
                            _UAServ.ReadItems(new List<EItem>() { _UAItem });
                            return new object[] { _UAItem.Properties.Value, _UAItem.Properties.GetQuality(), _UAItem.Properties.SourceTimestamp.ToLongTimeString() };
                        }
                        else
                        {
                            // Failure arrays keep the same three-slot shape, with the number 8 in
                            // the quality slot, so a caller that spreads the array gets consistent
                            // columns.
                            return new object[] { "Connection to OPC Expert failed.", 8, _UAItem.Properties.SourceTimestamp.ToLongTimeString() };
                        }
                    }
                    catch (Exception ex)
                    {
                        return new object[] { "Connection to OPC Expert failed. Exception: " + ex.Message, 8, (_UAItem != null ? _UAItem.Properties.SourceTimestamp.ToLongTimeString() : DateTime.Now.ToLongTimeString()) };
                    }
                }
                else
                {
                    return new object[] { "Too many read requests were made. Use \"ReadItems\" function for multiple items at once.", 8, DateTime.Now.ToLongTimeString() };
                }
            }
        }

        /// <summary>
        /// Reads up to 15 items on one server in a single call. Returns an array of three-element
        /// rows (value, quality, timestamp text), one per item, or a single message row on failure
        /// or throttling.
        /// </summary>
        public object[] ReadItems(string sComputer, string sServer, string sItemPaths)
        {
            lock (oReadLock)
            {
                //Get Options File
                if (!bGotOptions)
                {
                    GetOptions();
                    bGotOptions = true;
                }

                if (!bLicenced) bLicenced = IsOPCExpertActivated();
                if (bLicenced || (DateTime.Now - _LastRead).TotalSeconds > 1)
                {
                    _LastRead = DateTime.Now;
                    List<object> ItemValues = new List<object>();

                    bool bReadLock = false;
                    int iFailures = 0;
                    UAServer _UAServ = null;
                    List<EItem> _UAItems = new List<EItem>();

                    // Paths are split on the configured separator with empty entries kept, so an
                    // empty string yields one empty path.
                    List<string> sItemPathArray = sItemPaths.Split(new string[] { sSeparator }, StringSplitOptions.None).ToList();
                    bool bHaveSomeNew = false;
                    try
                    {
                        for (int i = 0; i < sItemPathArray.Count(); i++)
                        {
                            string sItemPath = sItemPathArray[i];
                            UAItem _UAItem = null;
                            string sServer_temp = sServer.ToString();
                            string sComputer_temp = sComputer.ToString();
                            bool bAlreadyExisted = false;

                            // Each path is resolved through GetUniqueID, which may create cache
                            // entries. bHaveSomeNew records whether any of those items were new.
                            string sUnique = GetUniqueID(sComputer_temp, sServer_temp, sItemPath, out _UAServ, out _UAItem, out bAlreadyExisted);
                            if (!bAlreadyExisted)
                                bHaveSomeNew = true;//This will be set to true if the item didn't exist
                            // The size check comes after resolution, so a 16th path is still
                            // resolved and cached before the loop stops. At most 15 items are
                            // read.
                            if (_UAItems.Count() > 14)
                            {
                                break;
                            }//max of 15 items.


                            _UAItems.Add(_UAItem);
                            if (!_UAServ.Connected) AttemptConnect(_UAServ);
                        }
                        try
                        {
                            // _UAServ is the server returned for the last path handled, and every
                            // collected item is read through it.
                            if (_UAServ.Connected)
                            {
                                if (bHaveSomeNew)
                                {
                                    // Properties are fetched for the whole batch as soon as any
                                    // one item is new.
                                    _UAServ.GetItemProperties(_UAItems, false);
                                }
                                _UAServ.ReadItems(_UAItems);
                                foreach (UAItem _UAItem in _UAItems)
                                {
                                    // Each item adds one object[] row, in the same order as the
                                    // paths.
                                    ItemValues.Add(new object[] { _UAItem.Properties.Value, _UAItem.Properties.GetQuality(), _UAItem.Properties.SourceTimestamp.ToLongTimeString() });
                                }
                                return ItemValues.ToArray();
                            }
                            else
                            {
                                ItemValues = new List<object>();
                                // A connection failure produces a single row holding the message
                                // and two empty strings, instead of one row per item.
                                ItemValues.Add(new object[] { "Connection to OPC Expert failed.", "", "" });
                                return ItemValues.ToArray();
                            }
                        }
                        catch (Exception ex)
                        {
                            ItemValues = new List<object>();
                            ItemValues.Add(new object[] { "Connection to OPC Expert failed. Exception: " + ex.Message, "", "" });
                            return ItemValues.ToArray();
                        }

                    }
                    catch (Exception ex)
                    {
                        ItemValues = new List<object>();
                        ItemValues.Add(new object[] { "Connection to OPC Expert failed. Exception: " + ex.Message, "", "" });
                        return ItemValues.ToArray();
                    }
                }
                else
                {
                    List<object> ItemValues = new List<object>();
                    // The throttle row puts 8 in the quality slot and the current time in the time
                    // slot.
                    ItemValues.Add(new object[] { "Too many read requests were made. Use \"ReadItems\" function for multiple items at once.", 8, DateTime.Now.ToLongTimeString() });
                    return ItemValues.ToArray();
                }
            }
        }

        /// <summary>
        /// Finds the install root and makes sure its Log Files folder exists. When the executable's
        /// configuration file exists there, it loads options and critical settings from the XML
        /// settings file and takes the list separator from them. Exceptions inside the try are
        /// swallowed, leaving earlier values in place.
        /// </summary>
        private void GetOptions()
        {
            // The install root is the assembly folder minus its last 16 characters. The paths
            // below are appended without a separator, so the remaining text must end in one.
            string sAppdata = AssemblyDirectory.Substring(0, AssemblyDirectory.Length - 16);
            string sLogPath = sAppdata + "Log Files";
            // Creates the log folder whenever it is missing. This step is outside the try, so a
            // failure here reaches the caller.
            if (!System.IO.Directory.Exists(sLogPath)) System.IO.Directory.CreateDirectory(sLogPath);
            string sLogFile = Path.Combine(sLogPath, "ExpertRTD Logs");

            bool Copy = false;

            string sLogFilePath = sLogFile;

            try
            {
                // OpenExeConfiguration is used only to ask whether the executable's .config file
                // exists; no value is read from it.
                Configuration config = ConfigurationManager.OpenExeConfiguration(sAppdata + "OPC Expert.exe");
                string sCurrent = System.Environment.CurrentDirectory.ToString();
                if (config.HasFile)
                {
                    OptionsConfigFile = LoadOptionsConfiguration(sAppdata);
                    CriticalSettingsConfigFile = OpenConfigurationFile(sAppdata);
                    // From here on, all splitting in this object uses the configured separator.
                    sSeparator = OptionsConfigFile.ExcelSeparator;
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Maps none, low, medium and high to the LogTrace filter levels Off, Error, Warning and
        /// Debug. Matching is case-sensitive, and any other text leaves the level unchanged.
        /// </summary>
        private void SetLoggingLevel(string sLevel)
        {
            switch (sLevel)
            {
                case "none":
                    LogTrace.ChangeLoggingLevel(FilterChoices.Off);
                    break;
                case "low":
                    LogTrace.ChangeLoggingLevel(FilterChoices.Error);
                    break;
                case "medium":
                    LogTrace.ChangeLoggingLevel(FilterChoices.Warning);
                    break;
                case "high":
                    LogTrace.ChangeLoggingLevel(FilterChoices.Debug);
                    break;
            }
        }

        /// <summary>
        /// Writes up to 15 values in one WriteItems call, each converted to its item's data type
        /// first. Returns 0 when every write result is good, 1 on any conversion, connection or
        /// write failure, and a text message when an unlicensed call comes within one second of the
        /// last write.
        /// </summary>
        public object WriteValues(string sComputer, string sServer, string sItemPaths, string WriteValues)
        {
            lock (oWriteLock)
            {
                //Get Options File
                if (!bGotOptions)
                {
                    GetOptions();
                    bGotOptions = true;
                }

                if (!bLicenced) bLicenced = IsOPCExpertActivated();
                if (bLicenced || (DateTime.Now - _LastWrite).TotalSeconds > 1)
                {
                    _LastWrite = DateTime.Now;

                    bool bReadLock = false;
                    int result = 0;
                    UAServer _UAServ = null;
                    List<UAItem> _UAItems = new List<UAItem>();
                    // Paths and values are split on the same separator and paired by position. A
                    // value list shorter than the path list throws when indexed, which the catch
                    // turns into 1; extra values are ignored.
                    List<string> sItemPathArray = sItemPaths.Split(new string[] { sSeparator }, StringSplitOptions.None).ToList();
                    List<string> sWriteValueArray = WriteValues.Split(new string[] { sSeparator }, StringSplitOptions.None).ToList();
                    List<ItemContainer> lContainers = new List<ItemContainer>();
                    try
                    {
                        
                        for (int i = 0; i < sItemPathArray.Count(); i++)
                        {
                            // The count check runs before a path is touched, so at most 15
                            // containers are written.
                            if (lContainers.Count() > 14)
                            {
                                break;
                            }//max of 15 items.

                            var sItemPath = sItemPathArray[i];
                            var sWriteValue = sWriteValueArray[i];
                            UAItem _UAItem = null;
                            string sServer_temp = sServer.ToString();
                            string sComputer_temp = sComputer.ToString();
                            bool bAlreadyExisted = false;

                            //Get Unique ID for the below
                            string sUnique = GetUniqueID(sComputer_temp, sServer_temp, sItemPath, out _UAServ, out _UAItem, out bAlreadyExisted);

                            if (!_UAServ.Connected)
                            {
                                AttemptConnect(_UAServ);
                            }
                            if (_UAServ.Connected)
                            {
                                // New items need their properties before conversion, because the
                                // target type comes from Properties.DataType.
                                if (!bAlreadyExisted)
                                {
                                    _UAServ.GetItemProperties(new List<EItem>() { _UAItem }, false);
                                }
                                object oValue = null;
                                bool bWriteFailure = false;
                                try
                                {
                                    Type type = _UAItem.Properties.DataType;
                                    // Interfaces.ConvertValueToType parses the text into that
                                    // type. oValue stays null whenever it throws, and the catch
                                    // then marks the write as failed.
                                    oValue = Interfaces.ConvertValueToType(type, sWriteValue);
                                }
                                catch (Exception )
                                {
                                    if (oValue == null)
                                    {
                                        bWriteFailure = true;
                                    }
                                }
                                if (!bWriteFailure)
                                {
                                    ItemContainer c = new ItemContainer(_UAItem, oValue, _UAItem.Properties.GetQuality(), _UAItem.Properties.SourceTimestamp);
                                    lContainers.Add(c);
                                }
                                else
                                {
                                    // This return happens before WriteItems, so one bad value in
                                    // any position means nothing at all is written.
                                    return 1;
                                }
                            }
                            else return 1;
                        }
                        // All containers go to the server of the last path handled.
                        List<ItemContainer> eWriteResults = _UAServ.WriteItems(lContainers);
                        // Success needs at least one result and every status good by
                        // StatusCode.IsGood; an empty result list counts as failure.
                        if (eWriteResults.Count > 0 && eWriteResults.All(r => StatusCode.IsGood(r.StatusCode))) result = 0;
                        else result = 1;
                    }
                    catch (Exception)
                    {
                        result = 1;
                    }
                    return result;
                }
                else
                {
                    // The throttle answer is text, while the other outcomes are the numbers 0 and
                    // 1.
                    return "Too many write requests were made. Use \"WriteValues\" function for multiple items at once.";
                }
            }
        }
        #endregion

        #region Private Functions

        #region General

        /// <summary>
        /// Resolves one cell's computer, server and item path to cached objects.
        /// TranslatePathToExpert can change the computer and server from what was passed, using the
        /// -&gt; separator, and reports whether the path already held a node id; those outputs feed
        /// ReferenceCheck. The returned string joins the raw computer and server with the
        /// translated path.
        /// </summary>
        private string GetUniqueID(string sComputer, string sServer, string sItemPath, out UAServer _UAServ, out UAItem _UAItem, out bool bAlreadyExisted)
        {
            //Convert our "translated path" back to a pure UA path
            bool bDetectedUA = false;

            string sCompUsed;
            string sServerUsed;
            string sTranslatedPath = Interfaces.TranslatePathToExpert(sComputer, sServer, sItemPath, sUAExpertSeperator, out sCompUsed, out sServerUsed, out bDetectedUA);
            ReferenceCheck(sCompUsed, sServerUsed, sTranslatedPath, bDetectedUA, out _UAServ, out _UAItem, out bAlreadyExisted);

            return sComputer + sServer + sTranslatedPath;
        }

        /// <summary>
        /// Look-up-or-create for the cache, under ReferenceLock: computer by BrowsePath, server by
        /// Url plus its computer's BrowsePath, item by BrowsePath. bAlreadyExisted is true only
        /// when an item path was given and a cached item was found. With a null path no item is
        /// made and _UAItem is null.
        /// </summary>
        private void ReferenceCheck(string sComputer, string sServer, string sItemPath, bool bItemHadNodeIdAlready, out UAServer _UAServ, out UAItem _UAItem, out bool bAlreadyExisted)
        {
            lock (ReferenceLock)
            {
                bAlreadyExisted = false;
                //First step, check PC Reference Directory
                string sCompTemp = sComputer;
                EComputer tempcomp = m_Resources.FirstOrDefault(x => x is EComputer && x.BrowsePath == sCompTemp) as EComputer;
                if (tempcomp == null)
                {
                    //Create it
                    tempcomp = new EComputer(null, sComputer);
                    m_Resources.Add(tempcomp);
                }

                string sServerTemp = sServer;
                UAServer tempserv = m_Resources.FirstOrDefault(x => x is UAServer && (x as UAServer).Url == sServerTemp && (x as UAServer).Computer.BrowsePath == sCompTemp) as UAServer;
                if (tempserv == null)
                {
                    //Create it
                    tempserv = new UAServer(tempcomp, sServer);
                    // A new server loads its client configuration file and gets a default session
                    // timeout of 10000, which the OPC UA client configuration reads as
                    // milliseconds, before it is cached.
                    ApplicationConfiguration ac = tempserv.LoadConfigurationFile();
                    ac.ClientConfiguration.DefaultSessionTimeout = 10000;
                    // Every new server gets the same PropertyChanged handler attached.
                    tempserv.PropertyChanged += Tempserv_PropertyChanged;
                    m_Resources.Add(tempserv);
                }

                _UAServ = tempserv;

                if (sItemPath == null)
                {
                    _UAItem = null;
                }
                else
                {
                    string sPathTemp = sItemPath;
                    // Items are matched by BrowsePath alone, so the server an item was created for
                    // plays no part in the match.
                    UAItem tempitem = m_Resources.FirstOrDefault(x => x is UAItem && (x as UAItem).BrowsePath == sPathTemp) as UAItem;
                    bAlreadyExisted = true;
                    if (tempitem == null)
                    {
                        //Create it
                        bAlreadyExisted = false;
                        ReferenceDescription rd = null;

                        //Mimic gets confused by missing a namespaceindex, so if the itempath already has a nodeid in then we won't assign a namespaceindex at this point (as we already have our own).   
                        if (!bItemHadNodeIdAlready)
                        {
                            // A plain path becomes a string identifier in namespace 2; for
                            // example, Tank1.Level gives ns=2;s=Tank1.Level.
                            rd = new ReferenceDescription()
                            {
                                NodeId = new ExpandedNodeId(sItemPath, (ushort)2),//DefaultTagNamespace for OPC UA DA is 2.  Streamlining DA though so can just assign here
                                BrowseName = new QualifiedName(sItemPath),
                                DisplayName = new Opc.Ua.LocalizedText(sItemPath)
                            };
                        }
                        else
                        {
                            // A path that already carries a node id, such as ns=3;i=1001, is
                            // parsed whole by ExpandedNodeId.
                            rd = new ReferenceDescription()
                            {
                                NodeId = new ExpandedNodeId(sItemPath),
                                BrowseName = new QualifiedName(sItemPath),
                                DisplayName = new Opc.Ua.LocalizedText(sItemPath)
                            };
                        }

                        // The item is created for the server just resolved and cached for later
                        // calls.
                        tempitem = new UAItem(_UAServ, rd);

                        m_Resources.Add(tempitem);
                    }
                    _UAItem = tempitem;
                }
            }
        }

        /// <summary>
        /// Receives property changes from every cached server; its body is empty.
        /// </summary>
        private void Tempserv_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        #endregion

        #region OPC UA Functions

        /// <summary>
        /// Returns raw history for one or more items as a 2-D array. It sets up logging, reads the
        /// format tokens, and resolves and connects the server from the first item. It then builds
        /// node ids for all items, runs a ReadRawModified history read over the span, and lays out
        /// either one column block per item or one row per distinct timestamp (allonerow). Errors
        /// inside the query are swallowed, and unlicensed results are cut to 100 rows.
        /// </summary>
        public object[,] ExpertRaw(string sComputer, string _server, string _items, string _StartTime, string _EndTime, int _MaxValues, string _Format, string sEmptyValueDisplay, bool bIncludeBounds)
        {
            // Uses the same install-root rule as GetOptions, but this log folder is the one
            // LogTrace is started with.
            string sAppdata = AssemblyDirectory.Substring(0, AssemblyDirectory.Length - 16);
            string sLogPath = sAppdata + "Log Files";
            if (!System.IO.Directory.Exists(sLogPath)) System.IO.Directory.CreateDirectory(sLogPath);
            string sLogFile = Path.Combine(sLogPath, "ExpertUDF Logs");

            bool Copy = false;

            string sLogFilePath = sLogFile;
            try
            {
                // Initialization errors are ignored, so a logging problem does not stop the query.
                LogTrace.Initialize(sLogFilePath, "ExpertUDF Logs");
            }
            catch (Exception ) { }

            // Start and end markers frame each call in the log.
            LogTrace.WriteImportantInfo("23042801");


            // The caller gets this empty 0-by-0 array if anything below fails before the real
            // array is built.
            object[,] Rawdata = new object[0, 0];

            GetOptions();

            int ColumnsIncrement = 0;
            //Options
            string[] sFormat = _Format.Split(new string[] { sSeparator }, StringSplitOptions.None);
            bool bArrayBounds = false;
            int iBoundsToProvide = 0;
            bool bAllOnOneRow = false;
            List<string> sUsing = new List<string>();
            bool bSplitTimeDate = false;
            // Defaults to true, so the time comes out as long time text unless a tt token is
            // given.
            bool bTimeMillis = true;
            bool bDefaultTimeSet = false;
            // Each format token adds its column type, in order, to sUsing and counts it in
            // ColumnsIncrement. allonerow, array(n) and unknown tokens add no column.
            foreach (string sForm in sFormat)
            {
                // Tokens are trimmed and lower-cased for matching, so " V " counts as v. sUsing
                // keeps the original text, and the layout loops normalize it again.
                switch (sForm.Trim().ToLower())
                {
                    case "allonerow":
                        bAllOnOneRow = true;
                        continue;
                    // q breaks out to the shared code below, which adds it only if allonerow has
                    // not already been seen. So "q,allonerow" keeps the quality column, while
                    // "allonerow,q" does not.
                    case "q":
                        break;
                    case "v":
                        sUsing.Add(sForm);
                        ColumnsIncrement++;
                        continue;
                    // t and tt both request a time column. bDefaultTimeSet is set when time is the
                    // first column, which decides whether time goes first or last in the allonerow
                    // layout. bTimeMillis follows whichever of t or tt comes last, so "t,tt" makes
                    // the t column a DateTime too.
                    case "t":
                        {
                            bSplitTimeDate = true;
                            if (sUsing.Count == 0) bDefaultTimeSet = true;
                            sUsing.Add(sForm);
                            bTimeMillis = true;
                            ColumnsIncrement++;
                            continue;
                        }
                    case "tt":
                        {
                            bSplitTimeDate = true;
                            if (sUsing.Count == 0) bDefaultTimeSet = true;
                            sUsing.Add(sForm);
                            bTimeMillis = false;
                            ColumnsIncrement++;
                            continue;
                        }
                    // array(n) selects one element of array values. "array(3)" splits at the
                    // parenthesis, drops the closing one, parses 3 and stores index 2; 0 or a
                    // negative number gives index 0. Other unknown tokens are skipped.
                    default:
                        if (sForm.ToLower().Contains("array("))
                        {
                            string[] farr = sForm.Split('(');
                            if (int.TryParse(farr[1].Remove(farr[1].Length - 1, 1), out iBoundsToProvide))
                            {
                                if (iBoundsToProvide > 0)
                                {
                                    iBoundsToProvide -= 1;
                                }
                                else
                                {
                                    iBoundsToProvide = 0;
                                }
                                bArrayBounds = true;
                            }
                        }
                        continue;
                }
                // Only q reaches this point.
                if (!bAllOnOneRow)
                {
                    sUsing.Add(sForm);
                    ColumnsIncrement++;
                }
            }
            try
            {
                // Items are split on the same separator, and the first one decides the server.
                string[] saItems = _items.Split(new string[] { sSeparator }, StringSplitOptions.None);
                UAServer _UAServ = null;
                UAItem _UAItem;
                bool bAlreadyExisted = false;
                //Get Unique ID for the below

                string sComputerUsed;
                string sServerUsed;
                // Only the first item goes through TranslatePathToExpert, and only to find the
                // computer and server. ReferenceCheck caches the translated item, but the query
                // uses the raw item texts below.
                string strItem = Interfaces.TranslatePathToExpert(sComputer, _server, saItems[0], "->", out sComputerUsed, out sServerUsed, out bAlreadyExisted);
                bool bTempCheck = false;
                ReferenceCheck(sComputerUsed, sServerUsed, strItem, bAlreadyExisted, out _UAServ, out _UAItem, out bTempCheck);
                // Connects right away, even when the cached server is already connected.
                AttemptConnect(_UAServ);


                List<EItem> ELItems = new List<EItem>();
                // Fresh UAItems are built on each call and are not added to the cache.
                foreach (string sItem in saItems)
                {
                    string strComp = sItem.ToString();
                    // Text starting with ns= is taken as a full node id, and the length guard
                    // keeps Substring from throwing on texts shorter than three characters.
                    // Anything else becomes a string id in namespace 2.
                    if (strComp.Length > 2 && strComp.Substring(0, 3) == "ns=")
                    {
                        {
                            //Create it
                            ReferenceDescription rd = new ReferenceDescription()
                            {
                                NodeId = new ExpandedNodeId(strComp),
                                BrowseName = new QualifiedName(strComp),
                                DisplayName = new Opc.Ua.LocalizedText(strComp)
                            };
                            UAItem tempitem = new UAItem(_UAServ, rd);

                            ELItems.Add(tempitem);
                        }
                    }
                    else
                    {
                        //Create it
                        ReferenceDescription rd = new ReferenceDescription()
                        {
                            NodeId = new ExpandedNodeId(strComp, (ushort)2),//DefaultTagNamespace for OPC UA DA is 2.  Streamlining DA though so can just assign here
                            BrowseName = new QualifiedName(strComp),
                            DisplayName = new Opc.Ua.LocalizedText(strComp)
                        };
                        UAItem tempitem = new UAItem(_UAServ, rd);

                        ELItems.Add(tempitem);
                    }
                }
                // Both times are parsed with DateTime.Parse in the current culture and treated as
                // local time until the UTC conversion below.
                DateTime dtStart = DateTime.Parse(_StartTime);
                DateTime dtEnd = DateTime.Parse(_EndTime);

                bool bFarbackwards = false;

                // A start later than the end is swapped, so the server receives an ascending span.
                // bFarbackwards later reverses each item's rows in the per-item layout.
                if (dtStart > dtEnd)
                {
                    //flip dates, result will be flipped
                    DateTime dt = dtStart;
                    dtStart = dtEnd;
                    dtEnd = dt;
                    bFarbackwards = true;
                }

                try
                {
                    //Define our query parameters
                    ReadRawModifiedDetails d = new ReadRawModifiedDetails();

                    // ReturnBounds asks for bounding values at the edges of the span, and
                    // IsReadModified false asks for raw values rather than modified ones.
                    ReadRawModifiedDetails d5 = new ReadRawModifiedDetails()
                    {
                        ReturnBounds = bIncludeBounds,
                        IsReadModified = false,
                        StartTime = dtStart,
                        EndTime = dtEnd,
                    };

                    // A _MaxValues of 0 means no per-node limit is sent.
                    if (_MaxValues != 0)
                        d5.NumValuesPerNode = (uint)_MaxValues;
                    // Times go to the server in UTC.
                    d5.StartTime = d5.StartTime.ToUniversalTime();
                    d5.EndTime = d5.EndTime.ToUniversalTime();
                    d = d5;

                    //Ensure that we obtain our item properties with the item via a multi-read below
                    _UAServ.GetItemProperties(ELItems, false);

                    // Reconnects, if needed, before the history read.
                    if (!_UAServ.Connected) AttemptConnect(_UAServ);
                    // The result is expected to be a list of HistoricalValues. Any other type
                    // gives null, the loop below throws into the swallowed catch, and the empty
                    // array is returned.
                    object oValuesRead = _UAServ.HistoryRead(ELItems, d);
                    List<HistoricalValues> lHVReturn = oValuesRead as List<HistoricalValues>;

                    // max is the longest update list among the items, and it sets the row count
                    // when no limit was given.
                    int max = 0;

                    //We get a number of rows to batch return, take the max.
                    foreach (HistoricalValues hv1 in lHVReturn)
                    {
                        List<ItemContainer> vqts = hv1.Updates;
                        if (vqts.Count > max) max = vqts.Count;
                    }

                    // Per-item layout: each item owns ColumnsIncrement + 1 columns, the last one
                    // an empty spacer. With format v,t and three items, each gets 3 columns, 9 in
                    // all: item 0 in columns 0 to 2, item 1 in 3 to 5, item 2 in 6 to 8.
                    if (!bAllOnOneRow)
                    {
                        if (_MaxValues != 0)
                        {
                            // With a limit, the array is exactly _MaxValues rows high, even when
                            // every item has fewer values.
                            Rawdata = new object[_MaxValues, (ColumnsIncrement + 1) * lHVReturn.Count];
                            max = _MaxValues;
                        }
                        else
                            Rawdata = new object[max, (ColumnsIncrement + 1) * lHVReturn.Count];
                        int iBlock = 0;
                        foreach (HistoricalValues hv in lHVReturn)
                        {
                            int iHorizontalIndex = 0;
                            List<ItemContainer> vqts = hv.Updates;
                            
                            // Reversing in place puts the latest value first when the caller gave
                            // the span backwards.
                            if (bFarbackwards)
                            {
                                vqts.Reverse();
                            }

                            // Row loop over the shared height. An item with fewer updates gets
                            // empty-value rows after its last update.
                            for (int i1 = 0; i1 < max; i1++)
                            {
                                if (vqts.Count > i1)
                                {
                                    ItemContainer vqt = vqts[i1];

                                    // A skipped update writes nothing and does not advance
                                    // iHorizontalIndex. Later values move up a row, and the bottom
                                    // rows of this block stay null.
                                    if (vqt.StatusCode == _startedquality || vqt.StatusCode == _stopquality)
                                        continue;
                                    int I3 = 0;
                                    foreach (string sus in sUsing)
                                    {
                                        switch (sus.Trim().ToLower())
                                        {
                                            case "q":
                                                Rawdata[iHorizontalIndex, (iBlock + I3)] = vqt.StatusCode.ToString();
                                                I3++;
                                                continue;
                                            // v goes through GetValue, which applies array(n)
                                            // selection and turns null into the empty-value text.
                                            case "v":
                                                Rawdata[iHorizontalIndex, (iBlock + I3)] = GetValue(vqt.Value, bArrayBounds, iBoundsToProvide, vqt.Item.Properties.DataType, sEmptyValueDisplay);
                                                I3++;
                                                continue;
                                            // With bTimeMillis true the cell is the local time as
                                            // long time text, without the date; with it false the
                                            // cell is the local DateTime value.
                                            case "t":
                                                if (bTimeMillis)
                                                {
                                                    Rawdata[iHorizontalIndex, (iBlock + I3)] = vqt.SourceTimeStamp.ToLocalTime().ToLongTimeString();
                                                }
                                                else
                                                {
                                                    Rawdata[iHorizontalIndex, (iBlock + I3)] = vqt.SourceTimeStamp.ToLocalTime();
                                                }
                                                I3++;
                                                continue;
                                            case "tt":
                                                Rawdata[iHorizontalIndex, (iBlock + I3)] = vqt.SourceTimeStamp.ToLocalTime();
                                                I3++;
                                                continue;
                                            default:
                                                continue;
                                        }
                                    }
                                }
                                else
                                {
                                    // Past the end of this item's updates, q, v and t cells get
                                    // the empty-value text, while a tt cell stays null.
                                    int I3 = 0;
                                    foreach (string sus in sUsing)
                                    {
                                        switch (sus.Trim().ToLower())
                                        {
                                            case "q":
                                                Rawdata[iHorizontalIndex, (iBlock + I3)] = sEmptyValueDisplay;
                                                I3++;
                                                break;
                                            case "v":
                                                Rawdata[iHorizontalIndex, (iBlock + I3)] = sEmptyValueDisplay;
                                                I3++;
                                                break;
                                            case "t":
                                                Rawdata[iHorizontalIndex, (iBlock + I3)] = sEmptyValueDisplay;
                                                I3++;
                                                break;
                                        }
                                    }
                                }
                                // Spacer column after the item's block.
                                Rawdata[iHorizontalIndex, (iBlock + ColumnsIncrement)] = "";
                                iHorizontalIndex++;
                                // Stops this item at _MaxValues rows.
                                if (_MaxValues != 0)
                                    if (iHorizontalIndex == _MaxValues)
                                    {
                                        break;
                                    }
                            }
                            // The next item's block starts after this block's spacer.
                            iBlock += ColumnsIncrement + 1;
                        }
                    }
                    else
                    {
                        // allonerow layout: one row per distinct source timestamp across all
                        // items, one value column per item and one time column, so the width is
                        // the item count plus 1.
                        int valueswant = ELItems.Count();

                        bool bTimeorV = true;
                        if (bTimeorV) valueswant++;

                        //Line up the values of every item by their timestamp
                        SortedList<DateTime, object[]> slRows = new SortedList<DateTime, object[]>();
                        // First pass: every timestamp becomes a key of a SortedList, so rows come
                        // out in ascending time whichever way the span was given. Each new row
                        // starts with the empty-value text in every item slot.
                        foreach (HistoricalValues hv in lHVReturn)
                        {
                            List<ItemContainer> vqts = hv.Updates;
                            foreach (ItemContainer vqt in vqts)
                            {
                                if (!slRows.ContainsKey(vqt.SourceTimeStamp))
                                {
                                    object[] oRow = new object[lHVReturn.Count];
                                    for (int i1 = 0; i1 < lHVReturn.Count; i1++)
                                    {
                                        oRow[i1] = sEmptyValueDisplay;
                                    }
                                    slRows.Add(vqt.SourceTimeStamp, oRow);
                                }
                            }
                        }

                        // The height is the number of distinct timestamps.
                        Rawdata = new object[slRows.Count, valueswant];
                        for (int iItem = 0; iItem < lHVReturn.Count; iItem++)
                        {
                            List<ItemContainer> vqts = lHVReturn[iItem].Updates;
                            foreach (ItemContainer vqt in vqts)
                            {
                                if (slRows.ContainsKey(vqt.SourceTimeStamp))
                                {
                                    // Second pass: each item's value goes into its own slot of the
                                    // row for that timestamp. When one item has two updates at the
                                    // same time, the later one in its list wins. Updates with the
                                    // two skipped status codes are not filtered in this layout.
                                    slRows[vqt.SourceTimeStamp][iItem] = GetValue(vqt.Value, bArrayBounds, iBoundsToProvide, vqt.Item.Properties.DataType, sEmptyValueDisplay);
                                }
                                else
                                {
                                    LogTrace.WriteError("20091810 - There was a problem trying to format Raw all in one row.");
                                }
                            }
                        }

                        // Rows are written in key order, and keys are converted to local time for
                        // display.
                        int iHorizontalIndex = 0;
                        foreach (KeyValuePair<DateTime, object[]> kvp in slRows)
                        {
                            int tempindex = 0;
                            // With a t or tt token, the time goes first when it was the first
                            // column token and after all values otherwise. Whether it is text or a
                            // DateTime follows bTimeMillis, as in the other layout.
                            if (bSplitTimeDate)
                            {
                                if (bDefaultTimeSet)
                                {
                                    if (bTimeMillis)
                                    {
                                        Rawdata[iHorizontalIndex, tempindex] = kvp.Key.ToLocalTime().ToLongTimeString();
                                    }
                                    else
                                    {
                                        Rawdata[iHorizontalIndex, tempindex] = kvp.Key.ToLocalTime();
                                    }
                                    tempindex++;
                                }
                                foreach (object oValue in kvp.Value)
                                {
                                    Rawdata[iHorizontalIndex, tempindex] = oValue;
                                    tempindex++;
                                }
                                if (!bDefaultTimeSet)
                                {
                                    if (bTimeMillis)
                                    {
                                        Rawdata[iHorizontalIndex, tempindex] = kvp.Key.ToLocalTime().ToLongTimeString();
                                    }
                                    else
                                    {
                                        Rawdata[iHorizontalIndex, tempindex] = kvp.Key.ToLocalTime();
                                    }
                                    tempindex++;
                                }
                            }
                            else
                            {
                                // Without a time token only the values are written, and the last
                                // column stays null.
                                foreach (object oValue in kvp.Value)
                                {
                                    Rawdata[iHorizontalIndex, tempindex] = oValue;
                                    tempindex++;
                                }
                            }
                            iHorizontalIndex++;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
            // When unlicensed, the result keeps only its first 100 rows; the licence is checked
            // again on every call.
            if (!IsOPCExpertActivated())
            {
                if (Rawdata.GetLength(0) > 100)
                {
                    Rawdata = ResizeArray(Rawdata, 100, Rawdata.GetLength(1));
                }
            }

            LogTrace.WriteImportantInfo("23042802");
            return Rawdata;
        }

        /// <summary>
        /// Copies the overlap of the original and the new size into a new array. Cells beyond the
        /// original stay null, and rows or columns beyond the new size are dropped.
        /// </summary>
        private object[,] ResizeArray(object[,] original, int rows, int cols)
        {
            object[,] newArray = new object[rows, cols];
            int minRows = Math.Min(rows, original.GetLength(0));
            int minCols = Math.Min(cols, original.GetLength(1));
            for (int i = 0; i < minRows; i++)
                for (int j = 0; j < minCols; j++)
                    newArray[i, j] = original[i, j];
            return newArray;
        }

        /// <summary>
        /// Returns aggregated history over fixed intervals as a 2-D array, with the same per-item
        /// blocks or allonerow mode as ExpertRaw. _Interval is the processing interval, and
        /// sAggregate is matched against the browse names of the aggregates the server reports.
        /// Unlike ExpertRaw it does no logging setup and fetches no item properties before the
        /// read.
        /// </summary>
        public object[,] ExpertProcessed(string sComputer, string _server, string _items, string _StartTime, string _EndTime, int _Interval, string _Format, string sAggregate, string sEmptyValueDisplay)
        {
            GetOptions();

            // Stays 0 throughout, so the per-item layout is sized by the longest update list and
            // does not stop early.
            int iMaxValues = 0;

            object[,] Rawdata = new object[0, 0];

            int ColumnsIncrement = 0;
            //Options
            string[] sFormat = _Format.Split(new string[] { sSeparator }, StringSplitOptions.None);
            bool bArrayBounds = false;
            int iBoundsToProvide = 0;
            bool bAllOnOneRow = false;
            List<string> sUsing = new List<string>();
            bool bSplitTimeDate = false;
            // Defaults to false here, unlike in ExpertRaw, so a format with no t token produces
            // DateTime values rather than time text.
            bool bTimeMillis = false;
            bool bDefaultTimeSet = false;
            bool bDateTimeCorrectly = false;
            foreach (string sForm in sFormat)
            {
                switch (sForm.Trim().ToLower())
                {
                    case "allonerow":
                        bAllOnOneRow = true;
                        continue;
                    case "q":
                        break;
                    case "v":
                        sUsing.Add(sForm);
                        ColumnsIncrement++;
                        continue;
                    case "t":
                        bSplitTimeDate = true;
                        if (sUsing.Count == 0) bDefaultTimeSet = true;
                        bTimeMillis = true;
                        sUsing.Add(sForm);
                        ColumnsIncrement++;
                        continue;
                    case "tt":
                        bSplitTimeDate = true;
                        if (sUsing.Count == 0) bDefaultTimeSet = true;
                        bTimeMillis = false;
                        sUsing.Add(sForm);
                        ColumnsIncrement++;
                        continue;
                    // 24t turns on the time column of the allonerow layout and can make it the
                    // first column. It adds no cell in the per-item layout and is not counted in
                    // ColumnsIncrement. bTimeMillis keeps whatever an earlier t or tt set.
                    case "24t":
                        bSplitTimeDate = true;
                        bDateTimeCorrectly = true;
                        if (sUsing.Count == 0) bDefaultTimeSet = true;
                        sUsing.Add(sForm);
                        continue;
                    default:
                        if (sForm.ToLower().Contains("array("))
                        {
                            string[] farr = sForm.Split('(');
                            if (int.TryParse(farr[1].Remove(farr[1].Length - 1, 1), out iBoundsToProvide))
                            {
                                if (iBoundsToProvide > 0)
                                {
                                    iBoundsToProvide -= 1;
                                }
                                else
                                {
                                    iBoundsToProvide = 0;
                                }
                                bArrayBounds = true;
                            }
                        }
                        continue;
                }
                if (!bAllOnOneRow)
                {
                    sUsing.Add(sForm);
                    ColumnsIncrement++;
                }
            }
            try
            {
                string[] saItems = _items.Split(new string[] { sSeparator }, StringSplitOptions.None);
                UAServer _UAServ = null;
                UAItem _UAItem;
                bool bAlreadyExisted = false;
                //Get Unique ID for the below

                string sComputerUsed;
                string sServerUsed;
                // As in ExpertRaw, the first item selects the server, but this version connects
                // only when the server is not already connected.
                string strItem = Interfaces.TranslatePathToExpert(sComputer, _server, saItems[0], "->", out sComputerUsed, out sServerUsed, out bAlreadyExisted);
                bool bTempCheck = false;
                ReferenceCheck(sComputerUsed, sServerUsed, strItem, bAlreadyExisted, out _UAServ, out _UAItem, out bTempCheck);
                if (!_UAServ.Connected)
                {
                    AttemptConnect(_UAServ);
                }
                List<EItem> ELItems = new List<EItem>();
                // Node ids are built as in ExpertRaw: ns= texts are parsed whole, and other texts
                // become strings in namespace 2.
                foreach (string sItem in saItems)
                {
                    string strComp = sItem.ToString();
                    if (strComp.Length > 2 && strComp.Substring(0, 3) == "ns=")
                    {
                        {
                            //Create it
                            ReferenceDescription rd = new ReferenceDescription()
                            {
                                NodeId = new ExpandedNodeId(strComp),
                                BrowseName = new QualifiedName(strComp),
                                DisplayName = new Opc.Ua.LocalizedText(strComp)
                            };
                            UAItem tempitem = new UAItem(_UAServ, rd);

                            ELItems.Add(tempitem);
                        }
                    }
                    else
                    {
                        //Create it
                        ReferenceDescription rd = new ReferenceDescription()
                        {
                            NodeId = new ExpandedNodeId(strComp, (ushort)2),//DefaultTagNamespace for OPC UA DA is 2.  Streamlining DA though so can just assign here
                            BrowseName = new QualifiedName(strComp),
                            DisplayName = new Opc.Ua.LocalizedText(strComp)
                        };
                        UAItem tempitem = new UAItem(_UAServ, rd);

                        ELItems.Add(tempitem);
                    }
                }
                // Parsing and swapping of the span work as in ExpertRaw.
                DateTime dtStart = DateTime.Parse(_StartTime);
                DateTime dtEnd = DateTime.Parse(_EndTime);

                bool bFarbackwards = false;

                if (dtStart > dtEnd)
                {
                    //flip dates, result will be flipped
                    DateTime dt = dtStart;
                    dtStart = dtEnd;
                    dtEnd = dt;
                    bFarbackwards = true;
                }

                // ReadProcessedDetails carries the span in UTC, the interval as given, and sloped
                // extrapolation turned off. UseServerCapabilitiesDefaults is set after the
                // aggregate list is filled.
                try
                {
                    //Define our query parameters
                    Opc.Ua.HistoryReadDetails d4 = new ReadProcessedDetails();
                    (d4 as ReadProcessedDetails).StartTime = dtStart;
                    (d4 as ReadProcessedDetails).EndTime = dtEnd;
                    (d4 as ReadProcessedDetails).ProcessingInterval = _Interval;
                    (d4 as ReadProcessedDetails).AggregateConfiguration.UseSlopedExtrapolation = false;

                    (d4 as ReadProcessedDetails).StartTime = (d4 as ReadProcessedDetails).StartTime.ToUniversalTime();
                    (d4 as ReadProcessedDetails).EndTime = (d4 as ReadProcessedDetails).EndTime.ToUniversalTime();


                    // Searches the server's supported aggregates for a browse name equal to
                    // sAggregate, case-sensitively; the last match wins. With no match,
                    // oAggregates stays a plain object, the cast to INode yields null, and the
                    // NodeId access throws into the swallowed catch, so an unknown aggregate name
                    // returns an empty array.
                    object oAggregates = new object();

                    foreach (INode node in _UAServ.ReturnSupportedAggregates())
                    {
                        if (node.BrowseName.Name == sAggregate)
                        {
                            oAggregates = node;
                        }
                    }

                    // The same aggregate id is added once for each item.
                    for (int i = 0; i < ELItems.Count(); i++)
                    {
                        (d4 as ReadProcessedDetails).AggregateType.Add((NodeId)(oAggregates as INode).NodeId);
                    }

                    (d4 as ReadProcessedDetails).AggregateConfiguration.UseServerCapabilitiesDefaults = true;

                    // The read result is handled as in ExpertRaw; a result that is not a list ends
                    // in the swallowed catch.
                    object oValuesRead = _UAServ.HistoryRead(ELItems, d4);
                    List<HistoricalValues> lHVReturn = oValuesRead as List<HistoricalValues>;

                    int max = 0;

                    //We get a number of rows to batch return, take the max.
                    foreach (HistoricalValues hv1 in lHVReturn)
                    {
                        List<ItemContainer> vqts = hv1.Updates;
                        if (vqts.Count > max) max = vqts.Count;
                    }

                    // Per-item layout with the same column blocks and spacer as ExpertRaw.
                    if (!bAllOnOneRow)
                    {
                        if (iMaxValues != 0)
                            Rawdata = new object[iMaxValues, (ColumnsIncrement + 1) * lHVReturn.Count];
                        else
                            Rawdata = new object[max, (ColumnsIncrement + 1) * lHVReturn.Count];
                        int iBlock = 0;
                        foreach (HistoricalValues hv in lHVReturn)
                        {
                            int iHorizontalIndex = 0;
                            List<ItemContainer> vqts = hv.Updates;

                            if (bFarbackwards)
                            {
                                vqts.Reverse();
                            }

                            // Rows run only as far as each item's own updates, so cells past an
                            // item's end stay null instead of showing the empty-value text.
                            foreach (ItemContainer vqt in vqts)
                            {
                                if (vqt.StatusCode == _startedquality || vqt.StatusCode == _stopquality)       //check for archiving gap data first and skip it completely
                                    continue;
                                int I3 = 0;
                                foreach (string sus in sUsing)
                                {
                                    switch (sus.Trim().ToLower())
                                    {
                                        case "q":
                                            Rawdata[iHorizontalIndex, (iBlock + I3)] = vqt.StatusCode.ToString();
                                            I3++;
                                            continue;
                                        case "v":
                                            // A null value is shown as the empty-value text
                                            // without calling GetValue.
                                            if (vqt.Value == null)
                                            {
                                                Rawdata[iHorizontalIndex, (iBlock + I3)] = sEmptyValueDisplay;
                                            }
                                            else
                                            {
                                                Rawdata[iHorizontalIndex, (iBlock + I3)] = GetValue(vqt.Value, bArrayBounds, iBoundsToProvide, vqt.Item.Properties.DataType, sEmptyValueDisplay);
                                            }
                                            I3++;
                                            continue;
                                        case "t":
                                            if (bTimeMillis)
                                            {
                                                // For intervals of 1000 ms or more, long time text
                                                // is enough. Shorter intervals get yyyy-MM-dd
                                                // HH:mm:ss.fff text, so rows that differ only by
                                                // milliseconds stay distinct.
                                                if (_Interval > 999)
                                                {
                                                    Rawdata[iHorizontalIndex, (iBlock + I3)] = vqt.SourceTimeStamp.ToLocalTime().ToLongTimeString();
                                                }
                                                else
                                                {
                                                    string format = "yyyy-MM-dd HH:mm:ss.fff";
                                                    Rawdata[iHorizontalIndex, (iBlock + I3)] = vqt.SourceTimeStamp.ToLocalTime().ToString(format);
                                                }
                                            }
                                            else
                                            {
                                                Rawdata[iHorizontalIndex, (iBlock + I3)] = vqt.SourceTimeStamp.ToLocalTime();
                                            }
                                            I3++;
                                            continue;
                                        case "tt":
                                            Rawdata[iHorizontalIndex, (iBlock + I3)] = vqt.SourceTimeStamp.ToLocalTime();
                                            I3++;
                                            continue;
                                        default:
                                            continue;
                                    }
                                }
                                Rawdata[iHorizontalIndex, (iBlock + ColumnsIncrement)] = "";
                                iHorizontalIndex++;
                                if (iMaxValues != 0)
                                    if (iHorizontalIndex == iMaxValues)
                                    {
                                        break;
                                    }
                            }
                            iBlock += ColumnsIncrement + 1;
                        }
                    }
                    else
                    {
                        // allonerow layout for aggregates: one column per item in item order plus
                        // one time column, with height max. Rows are taken by position, not lined
                        // up by timestamp as in ExpertRaw.
                        int valueswant = ELItems.Count();

                        bool bTimeorV = true;
                        if (bTimeorV) valueswant++;

                        int allmax = max;
                        Rawdata = new object[allmax, valueswant];

                        //Time or Value first??
                        int tempindex = 0;
                        // Value columns start at column 1 when the time column goes first.
                        if (bSplitTimeDate)
                        {
                            if (bDefaultTimeSet)
                            {
                                tempindex++;
                            }
                        }

                        // Fills one column per item from the result whose Item is that same EItem
                        // object.
                        foreach (EItem sub in ELItems)
                        {
                            HistoricalValues hvhis = default(HistoricalValues);
                            bool bFoundIt = false;
                            foreach (HistoricalValues hv1 in lHVReturn)
                            {
                                // Matching compares with ==, and when several results match, the
                                // last one wins.
                                if (hv1.Item == sub)
                                {
                                    hvhis = hv1;
                                    bFoundIt = true;
                                }
                            }

                            // An item with no matching result gets max placeholder containers with
                            // null values, each of which is then written as the empty-value text.
                            if (!bFoundIt)
                            {
                                hvhis.Updates = new List<ItemContainer>();
                                for (int i1 = 0; i1 < max; i1++) hvhis.Updates.Add(new ItemContainer(sub, null, 0, default(DateTime)));
                            }

                            int iHorizontalIndex = 0;
                            List<ItemContainer> vqts = hvhis.Updates;
                            // Reversed for backward spans, as in the per-item layout.
                            if (bFarbackwards)
                            {
                                vqts.Reverse();
                            }
                            foreach (ItemContainer vqt in vqts)
                            {
                                if (vqt.Value == null)
                                {
                                    Rawdata[iHorizontalIndex, tempindex] = sEmptyValueDisplay;
                                }
                                else
                                {
                                    Rawdata[iHorizontalIndex, tempindex] = GetValue(vqt.Value, bArrayBounds, iBoundsToProvide, vqt.Item.Properties.DataType, sEmptyValueDisplay);
                                }
                                iHorizontalIndex++;
                            }
                            tempindex++;
                        }

                        // The time column is filled from the first result only, because of the
                        // break after one pass. It goes in column 0 when time comes first, and in
                        // the column after the last item otherwise.
                        if (bSplitTimeDate)
                        {
                            foreach (HistoricalValues hv in lHVReturn)
                            {
                                int iHorizontalIndex = 0;
                                List<ItemContainer> vqts = hv.Updates;
                                foreach (ItemContainer vqt in vqts)
                                {
                                    if (bDefaultTimeSet)
                                    {
                                        if (bTimeMillis)
                                        {
                                            if (_Interval > 999)
                                            {
                                                Rawdata[iHorizontalIndex, 0] = vqt.SourceTimeStamp.ToLocalTime().ToLongTimeString();
                                            }
                                            else
                                            {
                                                string format = "yyyy-MM-dd HH:mm:ss.fff";
                                                Rawdata[iHorizontalIndex, 0] = vqt.SourceTimeStamp.ToLocalTime().ToString(format);
                                            }
                                        }
                                        else Rawdata[iHorizontalIndex, 0] = vqt.SourceTimeStamp.ToLocalTime();
                                    }
                                    else
                                    {
                                        if (bTimeMillis)
                                        {
                                            if (_Interval > 999)
                                            {
                                                Rawdata[iHorizontalIndex, ELItems.Count()] = vqt.SourceTimeStamp.ToLocalTime().ToLongTimeString();
                                            }
                                            else
                                            {
                                                string format = "yyyy-MM-dd HH:mm:ss.fff";
                                                Rawdata[iHorizontalIndex, ELItems.Count()] = vqt.SourceTimeStamp.ToLocalTime().ToString(format);
                                            }
                                        }
                                        else Rawdata[iHorizontalIndex, ELItems.Count()] = vqt.SourceTimeStamp.ToLocalTime();
                                    }
                                    iHorizontalIndex++;
                                }
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
            if (!IsOPCExpertActivated())
            {
                if (Rawdata.GetLength(0) > 100)
                {
                    Rawdata = ResizeArray(Rawdata, 100, Rawdata.GetLength(1));
                }
            }
            return Rawdata;
        }

        /// <summary>
        /// Turns one history value into a cell. Null becomes the empty-value text, and without
        /// array(n) other values are returned unchanged. With array(n), the value's ToString text
        /// is split on the list separator, each part is parsed as the type named by _type, and the
        /// element at the chosen index is returned, or "" when the array is shorter. If any part
        /// fails to parse, the array of string parts is returned.
        /// </summary>
        private object GetValue(object oValue, bool bArrayFormat, int iArrayIndex, Type _type, string _sEmptyValueDisplay)
        {
            object oReturn = oValue;
            if (oValue == null)
            {
                return _sEmptyValueDisplay;
            }
            else
            {
                // Values whose runtime type is float skip the array handling entirely.
                if (oValue.GetType() == typeof(float))
                {
                    try
                    {
                        oValue = double.Parse(oValue.ToString());
                    }
                    catch (Exception ) { }
                }
                else
                {
                    if (bArrayFormat)
                    {
                        // Type.Name is lower-cased for matching, so Int32 matches int32. Unlisted
                        // type names leave the value unchanged.
                        switch (_type.Name.ToLower())
                        {
                            case "datetime":
                                // DateTime parts are parsed with DateTime.Parse in the current
                                // culture.
                                string[] arregDTe = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    DateTime[] valueDTe = Array.ConvertAll(arregDTe, delegate (string s) { return DateTime.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (valueDTe.Length > iArrayIndex) oReturn = valueDTe[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = valueDTe;
                                    }
                                }
                                catch (Exception ) { oReturn = arregDTe; }
                                break;
                            case "byte":
                                string[] arreg1 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    byte[] value1 = Array.ConvertAll(arreg1, delegate (string s) { return Byte.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value1.Length > iArrayIndex) oReturn = value1[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value1;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg1; }
                                break;
                            case "sbyte":
                                string[] arreg = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    sbyte[] value9 = Array.ConvertAll(arreg, delegate (string s) { return sbyte.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value9.Length > iArrayIndex) oReturn = value9[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value9;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg; }
                                break;
                            case "int32":
                                string[] arreg2 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    // Example: with value text 10,20,30, a comma separator and
                                    // format array(2), the index is 1 and the result is the int
                                    // 20.
                                    int[] value2 = Array.ConvertAll(arreg2, delegate (string s) { return int.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value2.Length > iArrayIndex) oReturn = value2[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value2;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg2; }
                                break;
                            case "uint32":
                                string[] arregU32 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    uint[] valueU32 = Array.ConvertAll(arregU32, delegate (string s) { return uint.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (valueU32.Length > iArrayIndex) oReturn = valueU32[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = valueU32;
                                    }
                                }
                                catch (Exception ) { oReturn = arregU32; }
                                break;
                            case "int16":
                                string[] arreg3 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    short[] value3 = Array.ConvertAll(arreg3, delegate (string s) { return short.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value3.Length > iArrayIndex) oReturn = value3[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value3;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg3; }
                                break;
                            case "uint16":
                                string[] arreg32 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    ushort[] value32 = Array.ConvertAll(arreg32, delegate (string s) { return ushort.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value32.Length > iArrayIndex) oReturn = value32[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value32;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg32; }
                                break;
                            case "int64":
                                string[] arreg4 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    long[] value4 = Array.ConvertAll(arreg4, delegate (string s) { return long.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value4.Length > iArrayIndex) oReturn = value4[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value4;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg4; }
                                break;
                            case "uint64":
                                string[] arreg5 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    ulong[] value5 = Array.ConvertAll(arreg5, delegate (string s) { return ulong.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value5.Length > iArrayIndex) oReturn = value5[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value5;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg5; }
                                break;
                            case "single":
                                string[] arreg6 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    float[] value6 = Array.ConvertAll(arreg6, delegate (string s) { return float.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value6.Length > iArrayIndex) oReturn = value6[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value6;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg6; }
                                break;
                            case "double":
                                string[] arreg7 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    double[] value7 = Array.ConvertAll(arreg7, delegate (string s) { return double.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value7.Length > iArrayIndex) oReturn = value7[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value7;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg7; }
                                break;
                            case "char":
                                string[] arreg72 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    char[] value72 = Array.ConvertAll(arreg72, delegate (string s) { return char.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value72.Length > iArrayIndex) oReturn = value72[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value72;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg72; }
                                break;
                            // bool.Parse accepts True and False in any case, ignoring surrounding
                            // spaces; any other part makes the whole value fall back to the string
                            // parts.
                            case "boolean":
                                string[] arreg8 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    bool[] value8 = Array.ConvertAll(arreg8, delegate (string s) { return bool.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value8.Length > iArrayIndex) oReturn = value8[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value8;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg8; }
                                break;
                            case "bool":
                                string[] arreg9 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    bool[] value9 = Array.ConvertAll(arreg9, delegate (string s) { return bool.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value9.Length > iArrayIndex) oReturn = value9[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value9;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg9; }
                                break;
                            case "eventnotification":
                                oValue = oValue.ToString();
                                break;
                            // String values are split but not parsed, so the selected part is
                            // returned as text.
                            case "string":
                                string[] arreg10 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    if (bArrayFormat)
                                    {
                                        if (arreg10.Length > iArrayIndex) oReturn = arreg10[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = arreg10;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg10; }
                                break;
                            case "decimal":
                                string[] arreg11 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    decimal[] value11 = Array.ConvertAll(arreg11, delegate (string s) { return decimal.Parse(s); });
                                    if (bArrayFormat)
                                    {
                                        if (value11.Length > iArrayIndex) oReturn = value11[iArrayIndex];
                                        else oReturn = "";
                                    }
                                    else
                                    {
                                        oReturn = value11;
                                    }
                                }
                                catch (Exception ) { oReturn = arreg11; }
                                break;
                        }
                    }
                    else oReturn = oValue;
                }
                return oReturn;
            }
        }

        /// <summary>
        /// Converts a column name in letters to its 1-based number by reading it as base 26 with
        /// A=1: A is 1, Z is 26, AA is 1*26+1 = 27, and AB is 28. Lower case is accepted; null or
        /// empty input throws ArgumentNullException.
        /// </summary>
        private static int ExcelColumnNameToNumber(string columnName)
        {
            if (string.IsNullOrEmpty(columnName)) throw new ArgumentNullException("columnName");

            columnName = columnName.ToUpperInvariant();

            int sum = 0;
            for (int i = 0; i < columnName.Length; i++)
            {
                sum *= 26;
                // Characters outside A to Z are not rejected; each adds its character-code
                // distance from A, plus 1.
                sum += (columnName[i] - 'A' + 1);
            }
            return sum;
        }

        /// <summary>
        /// Looks up the GUID listed for a ProgID in the embedded server list, using a
        /// case-sensitive comparison. Returns the first match, or an empty string when nothing
        /// matches.
        /// </summary>
        private string GetGUIDfromProgID(string sProgID)
        {
            string sServerGUID = "";

            // The list comes from a resource string parsed by Utilities.LoadKnownOPCServers, not
            // by the LoadKnownOPCServers method of this class.
            string sGUIDs = Properties.Resources.OPC_Server_GUIDs;
            var knownFenvovoOPCServers = Utilities.LoadKnownOPCServers(sGUIDs, null, false);

            foreach (var k in knownFenvovoOPCServers)
            {
                if (k.ProgID == sProgID)
                {
                    sServerGUID = k.GUID;
                    break;
                }
            }
            return sServerGUID;
        }

        /// <summary>
        /// Parses CSV text into ServerInfo entries sorted by Description. Each non-empty line needs
        /// at least 12 fields: vendor, description, ProgID, GUID, support, then seven 0/1 flags for
        /// DA1, DA2, DA3, AE, HDA, UA and Xi. The first non-empty line is parsed like the others,
        /// so it must also have all fields, but it is then dropped as a header.
        /// </summary>
        public static List<ServerInfo> LoadKnownOPCServers(string sFile)
        {
            List<ServerInfo> km_knownServersOnly = new List<ServerInfo>();
            bool bFirstline = true;
            // Splitting on both CR and LF leaves an empty string between the two characters of
            // each CRLF, and the Where clause drops those.
            string[] saFile = sFile.Split(new char[] { '\n', '\r' });
            foreach (string ssFile in saFile.Where(T => T != ""))
            {
                List<string> sSplit = CSVLineSplitter(ssFile);
                ServerInfo nsi = new ServerInfo();
                nsi.Vendor = sSplit[0];
                // Quotes are stripped from the description and support fields only; other fields
                // keep any quote characters.
                nsi.Description = sSplit[1].Replace("\"", string.Empty);
                nsi.ProgID = sSplit[2];
                nsi.GUID = sSplit[3];
                nsi.Support = sSplit[4].Replace("\"", string.Empty);
                // Each flag column holding exactly "1" ORs its bit into Type; for example, 1s in
                // the DA2 and UA columns give 2 | 32 = 34.
                nsi.Type = nsi.Type | (sSplit[5] == "1" ? ServerType.DA1 : 0);
                nsi.Type = nsi.Type | (sSplit[6] == "1" ? ServerType.DA2 : 0);
                nsi.Type = nsi.Type | (sSplit[7] == "1" ? ServerType.DA3 : 0);
                nsi.Type = nsi.Type | (sSplit[8] == "1" ? ServerType.AE : 0);
                nsi.Type = nsi.Type | (sSplit[9] == "1" ? ServerType.HDA : 0);
                nsi.Type = nsi.Type | (sSplit[10] == "1" ? ServerType.UA : 0);
                nsi.Type = nsi.Type | (sSplit[11] == "1" ? ServerType.Xi : 0);
                if (!bFirstline) km_knownServersOnly.Add(nsi); else bFirstline = false;
            }

            // OrderBy is a stable sort, so entries with equal descriptions keep their file order.
            km_knownServersOnly = km_knownServersOnly.OrderBy(o => o.Description).ToList();
            List<ServerInfo> km_knownServers = km_knownServersOnly;
            return km_knownServers;
        }

        /// <summary>
        /// Splits one CSV line on commas outside double quotes. Quote characters stay in the
        /// fields: a,"b,c",d gives a, "b,c" and d. An empty line gives one empty field, a trailing
        /// comma gives a final empty field, and an unclosed quote runs past the end of the line and
        /// throws.
        /// </summary>
        public static List<string> CSVLineSplitter(string line)
        {
            List<string> values = new List<string>();

            int startIndex = 0;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == ',')
                {
                    values.Add(line.Substring(startIndex, i - startIndex));
                    startIndex = i + 1;
                }
                // On an opening quote, the index jumps to the matching closing quote, so commas in
                // between are not treated as split points.
                if (line[i] == '"')
                {
                    i++;
                    while (line[i] != '"')
                    {
                        i++;
                    }
                }
            }
            // Adds the text after the last comma as the final field.
            values.Add(line.Substring(startIndex, line.Length - startIndex));

            return values;
        }
        #endregion

        #region ES5 Functions

        #region RTD Function

        #region IsLicensed functions

        /// <summary>
        /// True only when licensing initializes and LicenseManagerStatic reports Licensed. Any
        /// exception, including one caused by settings that are not loaded, gives false.
        /// </summary>
        private bool IsOPCExpertActivated()
        {
            bool consoleActivated = false;
            try
            {
                LoadAndInitializeLicensing();
                if (LicenseManagerStatic.Licensed) consoleActivated = true;
                else consoleActivated = false;
            }
            catch (Exception)
            {
                consoleActivated = false;
            }
            return consoleActivated;
        }
        #endregion

        #endregion

        #region Licensing Functions

        /// <summary>
        /// Loads licence data from the registry and, when no licence key is stored there, fills
        /// each non-empty value from the critical settings. It then starts LicenseManagerStatic
        /// with the one-hour demo timeout and this assembly's version. CriticalSettingsConfigFile
        /// is read only when the registry key is missing, so GetOptions must have loaded it by
        /// then.
        /// </summary>
        private void LoadAndInitializeLicensing()
        {
            LicenseManager.InformationPack information = LicenseManagerStatic.LoadLicensingFromRegistry();

            if (String.IsNullOrEmpty(information.LicenseKey))
            {
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.LicenceKey))
                    information.LicenseKey = CriticalSettingsConfigFile.LicenceKey;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Company))
                    information.Company = CriticalSettingsConfigFile.Company;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Email))
                    information.Email = CriticalSettingsConfigFile.Email;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Phone))
                    information.Phone = CriticalSettingsConfigFile.Phone;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Name))
                    information.Name = CriticalSettingsConfigFile.Name;
            }

            // A second registry load gets the same fallback from the critical settings, and this
            // pack is the one passed to Initialize.
            LicenseManager.InformationPack informationUserProfile = LicenseManagerStatic.LoadLicensingFromRegistry();

            if (String.IsNullOrEmpty(informationUserProfile.LicenseKey))
            {
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.LicenceKey))
                    informationUserProfile.LicenseKey = CriticalSettingsConfigFile.LicenceKey;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Company))
                    informationUserProfile.Company = CriticalSettingsConfigFile.Company;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Email))
                    informationUserProfile.Email = CriticalSettingsConfigFile.Email;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Phone))
                    informationUserProfile.Phone = CriticalSettingsConfigFile.Phone;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Name))
                    informationUserProfile.Name = CriticalSettingsConfigFile.Name;
            }
            // The DemoExpired handler is attached on each call.
            LicenseManagerStatic.DemoExpired += new LicenseManagerStatic.demoexpiredhandler(DemoTimer_Expired);

            LicenseManagerStatic.Initialize(m_iDemoTimeOut, informationUserProfile, Assembly.GetExecutingAssembly().GetName().Version);
        }

        /// <summary>
        /// The demo-expiry handler has an empty body.
        /// </summary>
        private void DemoTimer_Expired(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handler with the licence-change signature; its body is empty.
        /// </summary>
        private void LicenseKey_Changed(object sender, LicenseManager.InformationPack information)
        {

        }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Builds a registry key path under CLSID for a COM type: the type's GUID in the default
        /// hyphenated form, upper-cased and wrapped in braces, then a backslash and the sub-key
        /// name. The doubled braces in the format string produce literal braces.
        /// </summary>
        private static string GetClsIdSubKeyName(Type type, string subKeyName)
        {
            return string.Format("CLSID\\{{{0}}}\\{1}", type.GUID.ToString().ToUpper(), subKeyName);
        }

        #region Internal Structs/Classes

        /// <summary>
        /// Bundles a value, a quality and a timestamp, with a text form for display.
        /// </summary>
        public struct ItemVQT
        {
            public object Value;
            public int Quality;
            public DateTime TimeStamp;
            public ItemVQT(object value, int _Quality, DateTime _TimeStamp)
            {
                Value = value;
                Quality = _Quality;
                TimeStamp = _TimeStamp;
            }

            /// <summary>
            /// Null gives an empty string, arrays go through FormatArrayValue, booleans become True
            /// or False, and any other value uses its ToString.
            /// </summary>
            public string GetValueAsString()
            {
                if (Value == null) return "";
                else if (this.Value.GetType().IsArray) return FormatArrayValue(Value);
                else if (this.Value.GetType() == typeof(bool)) return (bool)Value ? "True" : "False";
                else return this.Value.ToString();
            }

            /// <summary>
            /// Joins array elements with a comma and a space, so an int array of 1, 2, 3 gives "1,
            /// 2, 3".
            /// </summary>
            public static string FormatArrayValue(object ovalue)
            {
                string sReturn = "";
                foreach (var v in ovalue as System.Array)
                {
                    sReturn += v.ToString() + ", ";
                }
                // TrimEnd removes the final separator, but it also removes any trailing commas or
                // spaces that belong to the last element's own text.
                sReturn = sReturn.TrimEnd(',', ' ');
                return sReturn;
            }
        }

        /// <summary>
        /// Bit flags for server kinds. DA combines DA1, DA2 and DA3 into 7, and _ALL adds DA, AE,
        /// HDA, UA, Xi and SQL to make 639, leaving out Redundant and CSV.
        /// </summary>
        public enum ServerType
        {
            /// <summary>
            /// DA refers to members declared after it, which C# allows for enum constants.
            /// </summary>
            DA = DA1 + DA2 + DA3,
            DA1 = 1,
            DA2 = 2,
            DA3 = 4,
            AE = 8,
            HDA = 16,
            UA = 32,
            Xi = 64,
            Redundant = 128,
            CSV = 256,
            SQL = 512,
            _ALL = DA + AE + HDA + UA + Xi + SQL,
        }

        /// <summary>
        /// How a server is reached; members marked Obsolete give compiler warnings wherever they
        /// are used.
        /// </summary>
        public enum ServerConnectionType
        {
            PreInstalled = 0,
            [Obsolete("Installing servers via RemoteServer is not supported moving forward")]
            RemoteHost = 1,
            MimicDirect = 2,
            [Obsolete("Xi servers are not supported moving forward")]
            MimicDirectXiServer = 3,
            MimicDirectUAServer = 4,
            Tunneled = 5,
            [Obsolete("MimicDirectFile is not currently supported (CSV Playback)")]
            MimicDirectFile = 6,
        }
        /// <summary>
        /// One entry from the known-server list, as filled by LoadKnownOPCServers.
        /// </summary>
        public struct ServerInfo
        {
            public string Vendor { get; set; }
            public string Description { get; set; }
            public string ProgID { get; set; }
            public string GUID { get; set; }
            public string Support { get; set; }
            public ServerType Type { get; set; }
            public ServerConnectionType InstallType { get; set; }
            /// <summary>
            /// True when a ProgID is present, so a default struct reports false.
            /// </summary>
            public bool Set { get { return !string.IsNullOrEmpty(ProgID); } }
        }
        #endregion

        /// <summary>
        /// These overrides are marked ComVisible(false) to keep them out of the COM class
        /// interface, and each one delegates to the base implementation.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public override string ToString()
        {
            return base.ToString();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
