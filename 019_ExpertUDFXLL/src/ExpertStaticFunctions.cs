/*
 * Exposes Excel worksheet functions through Excel-DNA that read, write and history-read values on
 * OPC UA servers, along with a relative-time parser and connection and licence checks. Each
 * function marked as an Excel function first calls HookUPDllResolve, which attaches a handler that
 * loads dependency DLLs from the add-in folder found in Excel's registry options. Most of them
 * then call GetOptions to load the list separator and the settings from an XML file under a base
 * path derived from that folder. Item paths are translated, and ReferenceCheck finds or creates
 * computer, server and item objects in the static m_Resources cache, so later calls reuse sessions
 * and item metadata. Reads and writes each run under their own lock and, while unlicensed, are
 * limited to one call per second. Historical results are laid out as 2-D arrays and cut to 100
 * rows when unlicensed.
 */
#region Usings

using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ExcelDna.Integration;
using Microsoft.Win32;
using System.IO;
using System.Configuration;
using Licensing;
using Debugging;

#endregion
using System.Collections.Generic;
using Opc.Ua;
using CommonInterfaces;
using Resources;
using Resources.InterProcess;

namespace ExpertUDFXLL
{
    /// <summary>
    /// The worksheet entry points are static and share the static fields below across every call in
    /// the Excel process, so cached servers, items and loaded options outlive a single
    /// recalculation.
    /// </summary>
    public class ExpertStaticFunctions
    {
        private string sLang = "";
        private object olock = new object();
        private static ExpertUDF.ExpertFunctions _InnerFunctions = new ExpertUDF.ExpertFunctions();
        /// <summary>
        /// Both are set by GetOptions and stay null until it has found the settings file;
        /// LoadAndInitializeLicensing reads CriticalSettingsConfigFile whenever the registry holds
        /// no licence key.
        /// </summary>
        private static OptionsConfiguration OptionsConfigFile;
        private static CriticalSettingsConfiguration CriticalSettingsConfigFile;

        /// <summary>
        /// Each access runs GetLocation again, which means a fresh registry scan every time; the
        /// result ends with a path separator, or is empty when no add-in entry is found.
        /// </summary>
        private static string AssemblyDirectory
        {
            get
            {
                return GetLocation();
            }
        }

        /// <summary>
        /// Value, quality and timestamp triple with a text formatter that joins array values with
        /// commas and writes everything else through ToString, or as an empty string when the value
        /// is null.
        /// </summary>
        private struct ItemVQT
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
            public string GetValueAsString()
            {
                if (Value == null)
                    return "";
                if (Value.GetType().IsArray)
                {
                    return FormatArrayValue(Value);
                }
                else if (Value.GetType() == typeof(bool))
                {
                    return ((bool)Value) ? "True" : "False";
                }
                else
                {
                    return Value.ToString();
                }
            }
            /// <summary>
            /// Each element is followed by ", " and TrimEnd then strips the trailing run of commas
            /// and spaces, so {1,2,3} gives "1, 2, 3". A last element that itself ends in commas or
            /// spaces loses them too, and a null element throws on ToString.
            /// </summary>
            public static string FormatArrayValue(object ovalue)
            {
                string svalue = "";
                foreach (var item in ovalue as Array)
                {
                    svalue += item.ToString() + ", ";
                }
                svalue = svalue.TrimEnd(new char[] { ',', ' ' });
                return svalue;
            }

        }

        #region "LastValueOption"

        /// <summary>
        /// The historical readers compare each returned status code with these two; an entry
        /// carrying either one is treated as a bound and is not written to the sheet.
        /// </summary>
        private static StatusCode _stopquality = new StatusCode(0x80000036);
        private static StatusCode _startedquality = new StatusCode(0x80000037);

        #endregion "LastValueOption"

        #region "Logging"

        private static bool bInitiatedLogging = false;

        #endregion "Logging"

        #region "Licensing Components"

        /// <summary>
        /// One hour in milliseconds (3,600,000), passed to the licensing initialiser as the demo
        /// timeout.
        /// </summary>
        private static int m_iDemoTimeOut = (int)TimeSpan.FromHours(1).TotalMilliseconds;
        /// <summary>
        /// Process-wide cache of EComputer, UAServer and UAItem objects built by ReferenceCheck.
        /// Entries are only ever added, so a server session and its item metadata are reused by
        /// every later call that names the same computer, server and path.
        /// </summary>
        private static List<Resource> m_Resources = new List<Resource>();
        /// <summary>
        /// Separator for item paths, write values, format tokens and array values. GetOptions
        /// replaces it with the configured separator, so splitting depends on whether options were
        /// loaded before the split runs.
        /// </summary>
        private static string sSeparator = ",";
        /// <summary>
        /// Passed to the path translator in GetUniqueID; the historical functions pass the same
        /// literal directly rather than this field.
        /// </summary>
        private static string sUAExpertSeperator = "->";

        #endregion "Licensing Components"

        #region "Time Functions"

        /// <summary>
        /// Turns text into a time. Input that DateTime.Parse accepts whole is returned at once;
        /// otherwise each space-separated token that parses becomes the base time and is cut out,
        /// and the rest is scanned character by character for '*' (now), today, yesterday, weekday
        /// names and one signed offset such as +1d or -30m. The result is a string when
        /// bOutputString is true and a DateTime otherwise; any failure gives DateTime.MinValue.
        /// </summary>
        [ExcelFunction(
Description = "Translating relative, absolute and combined time from string. Example +1d is adding a day.",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static object OPCParseTime(string SourceString, bool bOutputString)
        {
            HookUPDllResolve();
            try
            {
                // Base time when nothing else sets it, so a bare offset like "+2h" is applied to
                // the current moment.
                DateTime DT = DateTime.Now;
                string Temp = "";

                // Flags are collected during the scan and applied afterwards; the base-time flags
                // are tested in a fixed order (now, today, yesterday, then Sunday through
                // Saturday), so the first one set wins.
                bool _flag_now = false;
                bool _flag_hasRelTime = false;
                bool _flag_relative_Day = false;
                bool _flag_relative_Yesterday = false;
                bool _flag_relative_Sunday = false;
                bool _flag_relative_Monday = false;
                bool _flag_relative_Tuesday = false;
                bool _flag_relative_Wednesday = false;
                bool _flag_relative_Thursday = false;
                bool _flag_relative_Friday = false;
                bool _flag_relative_Saturday = false;
                // The quantity flag turns on at the first '+' or '-', after which characters feed
                // the offset parser instead of the keyword matcher; the unit flag freezes the
                // number once a non-numeric character arrives.
                bool _flag_relative_Quantity_Set = false;
                bool _flag_relative_Plus = false;
                bool _flag_relative_UnitSet = false;
                // Offset stored as sign, number and unit between slashes, e.g. "+1/days/", and
                // split on '/' after the scan.
                string _valueRelTime = "";
                double _relNum = 0;
                // Whole-input attempt: anything DateTime.Parse accepts in the current culture is
                // returned unchanged, and the keyword scan never runs.
                try
                {
                    DateTime oTempTimeCheck = DateTime.Parse(SourceString);
                    if (bOutputString)
                        return oTempTimeCheck.ToString();
                    else
                        return oTempTimeCheck;
                }
                catch (Exception)
                {

                }

                try
                {
                    // Each token that parses on its own becomes DT and is removed from the input,
                    // so "08:00 +2h" leaves " +2h" to scan with DT at 08:00 today, giving 10:00.
                    // When several tokens parse, the last one sets DT.
                    string[] oSplits = SourceString.Split(new Char[] { ' ' });
                    foreach (string sSingleTest in oSplits)
                    {
                        try
                        {
                            DateTime oTempTimeCheck = DateTime.Parse(sSingleTest);
                            DT = oTempTimeCheck;
                            // Removal uses the first place the token's text occurs in the
                            // remaining input; when it is not found the input is kept as it is.
                            int iIndex = SourceString.IndexOf(sSingleTest);
                            string sTempLeftStringCut = (iIndex < 0) ? SourceString : SourceString.Remove(iIndex, sSingleTest.Length);
                            SourceString = sTempLeftStringCut.ToString();
                        }
                        catch (Exception)
                        {

                        }

                    }
                }
                catch (Exception)
                {

                }


                // Lower-casing lets keywords and unit letters match in any case; in the unit table
                // 'm' means minutes and 'o' means months.
                SourceString = SourceString.ToLower();
                // Cases that continue take the character without the shared append below; cases
                // that break fall through to the append and to the matching that follows it.
                foreach (char _str in SourceString)
                {
                    switch (_str)
                    {
                        // A '*' anywhere forces the current time, ahead of every other base-time
                        // flag.
                        case '*':
                            _flag_now = true;
                            continue;
                        // Every 't' sets the today flag unless it completes "sat", which takes the
                        // Saturday branch here. Because this case continues, the 't' is added to
                        // Temp only here; the yesterday, tue and thu matches below clear the today
                        // flag again.
                        case 't':
                            Temp += _str.ToString();
                            if (Temp == "sat")
                            {
                                _flag_relative_Saturday = true;
                                Temp = "";
                            }
                            else
                            {
                                _flag_relative_Day = true;
                            }

                            continue;
                        case 'y':
                            // A "y" on its own before any sign sets yesterday. It is also kept in
                            // the text, so "yesterday", "today" and the full weekday names are
                            // matched as whole words.
                            if (!_flag_relative_Quantity_Set && Temp.Trim() == "") _flag_relative_Yesterday = true;
                            break;
                        // A '+' starts a positive offset and empties Temp so the number is read
                        // from the next character onward.
                        case '+':
                            _flag_relative_Plus = true;
                            _flag_relative_Quantity_Set = true;
                            Temp = "";
                            continue;
                        // A '-' starts a negative offset; the sign is only used when the unit
                        // letter builds _valueRelTime.
                        case '-':
                            _flag_relative_Plus = false;
                            _flag_relative_Quantity_Set = true;
                            Temp = "";
                            continue;
                        // A comma has no meaning of its own and is appended to Temp like an
                        // ordinary character.
                        case ',':
                            break;

                    }
                    // Characters that reach here build Temp letter by letter until a keyword below
                    // matches and resets it.
                    Temp += _str.ToString();
                    // Offset mode: digits accumulate while Temp still parses as a number, e.g.
                    // "+15m" gives 1 and then 15, and the 'm' makes the parse fail and becomes the
                    // unit.
                    if (_flag_relative_Quantity_Set == true)
                    {
                        double _tempCheck = 0;

                        if (_flag_relative_UnitSet == false && double.TryParse(Temp, out _tempCheck))
                        {
                            _relNum = _tempCheck;
                        }
                        else
                        {
                            // First non-numeric character after the number: the number is frozen,
                            // and from here on each character replaces Temp, so the last character
                            // that is a known unit letter decides _valueRelTime.
                            _flag_relative_UnitSet = true;
                            _flag_hasRelTime = true;
                            Temp = _str.ToString();
                            string _plus;

                            if (_flag_relative_Plus)
                            {
                                _plus = "+";
                            }
                            else
                            {
                                _plus = "-";
                            }

                            // Unit letters s, m, h, d, o, y and w give seconds, minutes, hours,
                            // days, months, years and weeks; "-2h" yields "-2/hours/". An unknown
                            // letter, as in "+5x", leaves the string empty, the later parse
                            // throws, and the function returns DateTime.MinValue.
                            switch (Temp)
                            {
                                case "s":
                                    _valueRelTime = _plus + _relNum.ToString() + "/seconds/";
                                    break;
                                case "m":
                                    _valueRelTime = _plus + _relNum.ToString() + "/minutes/";
                                    break;
                                case "h":
                                    _valueRelTime = _plus + _relNum.ToString() + "/hours/";
                                    break;
                                case "d":
                                    _valueRelTime = _plus + _relNum.ToString() + "/days/";
                                    break;
                                case "wd":
                                    _valueRelTime = _plus + _relNum.ToString() + "/weekdays/";
                                    break;
                                case "yd":
                                    _valueRelTime = _plus + _relNum.ToString() + "/yeardays/";
                                    break;
                                case "o":
                                    _valueRelTime = _plus + _relNum.ToString() + "/months/";
                                    break;
                                case "y":
                                    _valueRelTime = _plus + _relNum.ToString() + "/years/";
                                    break;
                                case "w":
                                    _valueRelTime = _plus + _relNum.ToString() + "/weeks/";
                                    break;

                                default:
                                    break;
                            }
                        }

                    }
                    else
                    {
                        // Keyword mode before any sign: Temp is tested after each appended
                        // character, so a short weekday name matches as soon as its third letter
                        // arrives and resets Temp, which is also how full weekday names are
                        // recognised.
                        switch (Temp)
                        {
                            case "today":
                                _flag_relative_Day = true;
                                Temp = "";
                                break;
                            case "yesterday":
                                // The 't' inside "yesterday" set the today flag, which is tested
                                // first, so it is cleared here for the yesterday branch to run.
                                if (_flag_relative_Day) _flag_relative_Day = false;
                                _flag_relative_Yesterday = true;
                                Temp = "";
                                break;
                            case "sun":
                            case "sunday":
                                _flag_relative_Sunday = true;
                                Temp = "";
                                break;
                            case "mon":
                            case "monday":
                                _flag_relative_Monday = true;
                                Temp = "";
                                break;
                            case "tue":
                            case "tuesday":
                                // The 't' in "tue" set the today flag, which is tested before the
                                // weekday flags, so it is cleared here; the thu case does the
                                // same.
                                _flag_relative_Day = false;
                                _flag_relative_Tuesday = true;
                                Temp = "";
                                break;
                            case "wed":
                            case "wednesday":
                                _flag_relative_Wednesday = true;
                                Temp = "";
                                break;
                            case "thu":
                            case "thursday":
                                _flag_relative_Day = false;
                                _flag_relative_Thursday = true;
                                Temp = "";
                                break;
                            case "fri":
                            case "friday":
                                _flag_relative_Friday = true;
                                Temp = "";
                                break;
                            case "sat":
                            case "saturday":
                                _flag_relative_Saturday = true;
                                Temp = "";
                                break;
                        }
                    }
                }
                // The first set flag in this order picks the base; when none is set DT keeps the
                // current time or the time from a parsed token.
                if (_flag_now)
                {
                    DT = DateTime.Now;
                }
                else if (_flag_relative_Day)
                {
                    // Parsing "0:0" gives midnight of the current day, the starting point for
                    // today, yesterday and the weekday searches.
                    DT = DateTime.Parse("0:0");
                }
                else if (_flag_relative_Yesterday)
                {
                    DT = DateTime.Parse("0:0");
                    DT = DT.AddDays(-1);
                }
                else if (_flag_relative_Sunday)
                {
                    // The weekday search steps back at least one day before testing, so it gives
                    // the most recent earlier Sunday at midnight: run on a Wednesday it goes back
                    // three days, and run on a Sunday it goes back seven.
                    DT = DateTime.Parse("0:0");

                    bool _when = true;
                    while (_when)
                    {
                        DT = DT.AddDays(-1);
                        if (DT.DayOfWeek == DayOfWeek.Sunday) _when = false;
                    }
                }

                else if (_flag_relative_Monday)
                {
                    // Same backward search for Monday; the Tuesday to Saturday branches below
                    // follow the same pattern with their own day.
                    DT = DateTime.Parse("0:0");
                    bool _when = true;
                    while (_when)
                    {
                        DT = DT.AddDays(-1);
                        if (DT.DayOfWeek == DayOfWeek.Monday) _when = false;
                    }
                }
                else if (_flag_relative_Tuesday)
                {
                    DT = DateTime.Parse("0:0");
                    bool _when = true;
                    while (_when)
                    {
                        DT = DT.AddDays(-1);

                        if (DT.DayOfWeek == DayOfWeek.Tuesday) _when = false;
                    }
                }
                else if (_flag_relative_Wednesday)
                {
                    DT = DateTime.Parse("0:0");
                    bool _when = true;
                    while (_when)
                    {
                        DT = DT.AddDays(-1);
                        if (DT.DayOfWeek == DayOfWeek.Wednesday) _when = false;
                    }
                }
                else if (_flag_relative_Thursday)
                {
                    DT = DateTime.Parse("0:0");
                    bool _when = true;
                    while (_when)
                    {
                        DT = DT.AddDays(-1);

                        if (DT.DayOfWeek == DayOfWeek.Thursday) _when = false;
                    }
                }
                else if (_flag_relative_Friday)
                {
                    DT = DateTime.Parse("0:0");
                    bool _when = true;
                    while (_when)
                    {
                        DT = DT.AddDays(-1);

                        if (DT.DayOfWeek == DayOfWeek.Friday) _when = false;
                    }
                }
                else if (_flag_relative_Saturday)
                {
                    DT = DateTime.Parse("0:0");
                    bool _when = true;
                    while (_when)
                    {
                        DT = DT.AddDays(-1);

                        if (DT.DayOfWeek == DayOfWeek.Saturday) _when = false;
                    }
                }

                // Applies the one stored offset to the chosen base: "today+6h" sets the today
                // flag, stores "+6/hours/", and gives 06:00 today.
                if (_flag_hasRelTime)
                {
                    string[] _valueRelTimes = _valueRelTime.Split('/');
                    // double.Parse reads sign and number together, e.g. -1.5 from "-1.5/hours/";
                    // months and years cut the number to an int, so in a culture with '.' decimals
                    // "+1.5o" adds one month.
                    double _relValues = double.Parse(_valueRelTimes[0]);

                    switch (_valueRelTimes[1])
                    {
                        case "seconds":
                            DT = DT.AddSeconds(_relValues);
                            break;
                        case "minutes":
                            DT = DT.AddMinutes(_relValues);
                            break;
                        case "hours":
                            DT = DT.AddHours(_relValues);
                            break;
                        case "days":
                            DT = DT.AddDays(_relValues);
                            break;
                        case "weekdays":
                            // Weekdays multiply the number by 5, yeardays by 365 and weeks by 7
                            // before AddDays is called.
                            DT = DT.AddDays(_relValues * 5);
                            break;
                        case "yeardays":
                            DT = DT.AddDays(_relValues * 365);
                            break;
                        case "months":
                            DT = DT.AddMonths((int)_relValues);
                            break;
                        case "years":
                            DT = DT.AddYears((int)_relValues);
                            break;
                        case "weeks":
                            DT = DT.AddDays(_relValues * 7);
                            break;
                        default:
                            break;
                    }


                }
                // The string form uses the current culture's default DateTime format.
                if (bOutputString)
                    return DT.ToString();
                else
                    return DT;
            }
            catch (Exception)
            {
                // Any exception, including one from an empty offset string, returns
                // DateTime.MinValue even when a string result was requested.
                return DateTime.MinValue;
            }
        }

        #endregion "Time Functions"

        #region "OPCExpert Specific Functions: Check Functions - License and UDF"

        /// <summary>
        /// Returns true when hooking the resolver and loading options both finish, or the exception
        /// message otherwise; GetOptions catches errors inside its own try block, so only failures
        /// before it, such as an add-in path shorter than 17 characters, come back as a message.
        /// </summary>
        [ExcelFunction(
Description = "OPC EXPERT UDF Check will confirm if the Excel files for user defined functions are installed correctly.",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static object OPCExpertUDFCheck()
        {
            try
            {
                HookUPDllResolve();
                GetOptions();
                return true;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns the licence state as a bool; any exception from the check becomes false.
        /// </summary>
        [ExcelFunction(
Description = "OPC EXPERT Lic Check will confirm if OPC Expert is licensed on this computer.",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static object OPCExpertLicCheck()
        {
            HookUPDllResolve();
            try
            {
                return IsOPCExpertActivated();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This loader and LoadOptionsConfiguration each load the whole XML file and keep one
        /// section of it, so GetOptions parses the file twice.
        /// </summary>
        private static CriticalSettingsConfiguration OpenConfigurationFile(string CurrentDirectory)
        {
            string sTheFile = Path.Combine(CurrentDirectory, "Settings", "Expert Configuration.xml");
            CriticalSettingsConfiguration _ = ExpertConfiguration.LoadFromFile(sTheFile, true).Settings;

            return _;
        }

        /// <summary>
        /// The argument is a directory; Settings\Expert Configuration.xml is added here.
        /// </summary>
        private static OptionsConfiguration LoadOptionsConfiguration(string filename)
        {
            string sTheFile = Path.Combine(filename, "Settings", "Expert Configuration.xml");
            OptionsConfiguration _ = ExpertConfiguration.LoadFromFile(sTheFile, true).Options;
            return _;
        }

        /// <summary>
        /// Connects with the current default endpoint; if the server is still disconnected it
        /// discovers the server's endpoints, adopts the first one as the default and tries once
        /// more. Exceptions are logged and never thrown, so callers read Connected afterwards; with
        /// no endpoints found, FirstOrDefault passes null to the endpoint constructor.
        /// </summary>
        private static void AttemptConnect(UAServer tempserv)
        {
            try
            {
                tempserv.Connect();
                if (!tempserv.Connected)
                {
                    tempserv.DiscoverEndPoints(true);
                    var oEnds = tempserv.GetEndpoints();
                    tempserv.DefaultEndpoint = new Opc.Ua.ConfiguredEndpoint(null, oEnds.FirstOrDefault());
                    tempserv.Connect();
                }
            }
            catch (Exception exe)
            {
                LogTrace.WriteError("23062801 - There was an error trying to connect to the UA Server. Exception: " + exe.Message);
            }
        }

        /// <summary>
        /// Reports whether a session to the given server URL on the given host is or can be opened:
        /// a cached server is reconnected when needed, otherwise ReferenceCheck creates and caches
        /// one before AttemptConnect runs.
        /// </summary>
        [ExcelFunction(
Description = "OPC EXPERT Check Specific Connection will check if there is an active OPC Expert connection to the passed in host and specific UA Server port.",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static bool OPCCheckSpecificConnection(string Host, string Server)
        {
            HookUPDllResolve();
            GetOptions();
            // "localhost" and the machine name map to Environment.MachineName, and any other host
            // is upper-cased, so the same name with different letter case reaches the same cached
            // computer.
            bool bLocalHost = (Host.ToLower() == "localhost" || Host.ToLower() == Environment.MachineName);

            var sInputComputer = Host;

            Host = Environment.MachineName;

            if (bLocalHost)
            {
                sInputComputer = Environment.MachineName;
            }
            else
            {
                sInputComputer = sInputComputer.ToUpper();
            }

            string sServerTemp = Server;
            // Cached server lookup uses the exact URL text and the computer's browse path; a URL
            // that differs only in letter case gives a different cache entry.
            UAServer _UAserver = m_Resources.FirstOrDefault(x => (x is UAServer) && ((x as EServer).Url == sServerTemp && (x as EServer).Computer.BrowsePath == sInputComputer)) as UAServer;
            bool bOpen = false;
            if (_UAserver != null)
            {
                if (!_UAserver.Connected)
                {
                    AttemptConnect(_UAserver);
                }
                bOpen = _UAserver.Connected;
            }
            else
            {
                UAItem _UAItem = null;

                bool bTemp4 = false;
                // A null item path makes ReferenceCheck resolve only the computer and server, so
                // _UAItem stays null.
                ReferenceCheck(sInputComputer, sServerTemp, null, false, out _UAserver, out _UAItem, out bTemp4);
                AttemptConnect(_UAserver);
                bOpen = _UAserver.Connected;
            }
            return bOpen;
        }

        /// <summary>
        /// Same check as OPCCheckSpecificConnection, except that the server URL is built from the
        /// normalised host name with a fixed port and path instead of being passed in.
        /// </summary>
        [ExcelFunction(
Description = "OPC EXPERT Check Connection will check if there is an active OPC Expert connection to the passed in host.",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static bool OPCCheckConnection(string Host)
        {
            string sInputComputer = Host;
            HookUPDllResolve();
            GetOptions();

            bool bLocalHost = (Host.ToLower() == "localhost" || Host.ToLower() == Environment.MachineName);

            Host = Environment.MachineName;

            if (bLocalHost)
            {
                sInputComputer = Environment.MachineName;
            }
            else
            {
                sInputComputer = sInputComputer.ToUpper();
            }

            bool bOpen = false;
            // For "localhost" the URL uses this machine's name, so local and named calls share one
            // cache entry.
            string sServerTemp = "opc.tcp://" + sInputComputer + ":57888/OpcExpert";
            UAServer _UAserver = m_Resources.FirstOrDefault(x => (x is UAServer) && ((x as EServer).Url == sServerTemp && (x as EServer).Computer.BrowsePath == sInputComputer)) as UAServer;

            if (_UAserver != null)
            {
                if (!_UAserver.Connected)
                {
                    AttemptConnect(_UAserver);
                }
                bOpen = _UAserver.Connected;
            }
            else
            {
                UAItem _UAItem = null;
                bool bTemp4 = false;
                ReferenceCheck(sInputComputer, sServerTemp, null, false, out _UAserver, out _UAItem, out bTemp4);
                AttemptConnect(_UAserver);
                bOpen = _UAserver.Connected;
            }
            return bOpen;
        }

        /// <summary>
        /// Same check as OPCCheckConnection, but exceptions from host normalisation and from
        /// connecting are shown in message boxes with numeric prefixes, and the method returns
        /// false instead of throwing.
        /// </summary>
        public static bool OPCExpertDiagnosticMessageBox(string Host)
        {
            var sInputComputer = Host;
            try
            {
                HookUPDllResolve();
                GetOptions();

                bool bLocalHost = (Host.ToLower() == "localhost" || Host.ToLower() == Environment.MachineName);

                Host = Environment.MachineName;

                if (bLocalHost)
                {
                    sInputComputer = Environment.MachineName;
                }
                else
                {
                    sInputComputer = sInputComputer.ToUpper();
                }

            }
            catch (Exception exe)
            {

                // MessageBox.Show blocks the calling thread until the user closes the box.
                MessageBox.Show("24030710 - " + exe.Message);
            }
            bool bOpen = false;
            try
            {
                string sServerTemp = "opc.tcp://" + sInputComputer + ":57888/OpcExpert";
                UAServer _UAserver = m_Resources.FirstOrDefault(x => (x is UAServer) && ((x as EServer).Url == sServerTemp && (x as EServer).Computer.BrowsePath == sInputComputer)) as UAServer;

                if (_UAserver != null)
                {
                    if (!_UAserver.Connected)
                    {
                        AttemptConnect(_UAserver);
                    }
                    bOpen = _UAserver.Connected;
                }
                else
                {
                    UAItem _UAItem = null;
                    bool bTemp4 = false;
                    ReferenceCheck(sInputComputer, sServerTemp, null, false, out _UAserver, out _UAItem, out bTemp4);
                    AttemptConnect(_UAserver);
                    bOpen = _UAserver.Connected;
                }
            }
            catch (Exception exe)
            {
                MessageBox.Show("24030711 - " + exe.Message);
            }
            return bOpen;
        }

        #endregion "OPCExpert Specific Functions: Check Functions - License and UDF"

        #region "Assembly Resolving"

        /// <summary>
        /// m_resolvelock serialises the resolve handler, and m_resolvelockHookup with
        /// bHookedUPResolve makes sure the handler is attached to the AppDomain once.
        /// </summary>
        private static object m_resolvelock = new object();
        private static object m_resolvelockHookup = new object();
        private static bool bHookedUPResolve = false;

        /// <summary>
        /// The flag is set inside the lock, so two first calls at the same time cannot subscribe
        /// twice, which would make the handler run twice for each failed load.
        /// </summary>
        private static void HookUPDllResolve()
        {
            lock (m_resolvelockHookup)
            {
                if (!bHookedUPResolve)
                {
                    bHookedUPResolve = true;
                    AppDomain.CurrentDomain.AssemblyResolve += ResolveResourcesFromFolder;
                }
            }
        }

        /// <summary>
        /// Finds the add-in folder from Excel's OPEN option values under the 16.0 Options key:
        /// values naming either add-in file must have the form /x followed by a quoted full path,
        /// the prefix and quotes are removed, and if the file exists the folder part is returned
        /// with its trailing separator. Returns an empty string when the key, a matching value or
        /// the file is missing, and logs and returns empty on errors.
        /// </summary>
        private static string GetLocation()
        {
            string test = "";

            try
            {
                RegistryKey regCheck = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Office\16.0\Excel\Options", true);

                List<string> sValuesChecked = new List<string>();

                if (regCheck != null)
                {
                    var sNames = regCheck.GetValueNames();

                    // Loop through each name/value in the 
                    // registry key to see if the value is there. 
                    foreach (string sName in sNames)
                    {
                        // We are only interested in names that begin with "OPEN".
                        if (sName.Length > 3)
                        {
                            // Only names of four or more characters whose first four letters are
                            // "open" in any case are considered, which covers OPEN, OPEN1, OPEN2
                            // and so on.
                            if (sName.Substring(0, 4).ToLower() == "open")
                            {
                                string sRegValue = regCheck.GetValue(sName).ToString();
                                if (sRegValue.ToLower().Contains("expertudfxll-addin.xll") || sRegValue.ToLower().Contains("expertudfxll-addin64.xll"))
                                {
                                    sValuesChecked.Add(sRegValue);
                                }
                            }
                        }
                    }
                    foreach (string sRegPathChecked in sValuesChecked)
                    {
                        if (sRegPathChecked.Length > 2)
                        {
                            // For a value like /x "<folder>\<add-in>.xll", Substring(4, Length -
                            // 5) skips the three-character prefix and the opening quote and drops
                            // the closing quote.
                            if (sRegPathChecked.Substring(0, 3).ToLower() == "/x ")
                            {
                                string sPathTemp = sRegPathChecked.Substring(4, sRegPathChecked.Length - 5);

                                if (File.Exists(sPathTemp))
                                {
                                    // The 32-bit file name is not a substring of the 64-bit name,
                                    // so this test picks the right file, and the matching name
                                    // length is cut from the end, e.g. "<folder>\" plus the 64-bit
                                    // name gives "<folder>\".
                                    if (sRegPathChecked.ToLower().Contains("expertudfxll-addin.xll"))
                                    {
                                        string sTest = sPathTemp;
                                        sTest = sTest.Substring(0, sTest.Length - "ExpertUDFXLL-AddIn.xll".Length);
                                        return sTest;
                                    }
                                    else
                                    {
                                        string sTest = sPathTemp;
                                        sTest = sTest.Substring(0, sTest.Length - "ExpertUDFXLL-AddIn64.xll".Length);
                                        return sTest;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception eeeee)
            {
                LogTrace.WriteError("23062901 - Could not find location, Exception: " + eeeee.Message);
            }

            return test;
        }

        /// <summary>
        /// AssemblyResolve handler: takes the simple name before the first comma of the requested
        /// identity (or the text with ".dll" removed) and loads &lt;add-in
        /// folder&gt;/&lt;name&gt;.dll with LoadFrom, e.g. "Opc.Ua.Core, Culture=neutral" looks for
        /// Opc.Ua.Core.dll. Serializer and satellite resource requests return null, which the
        /// runtime treats as not resolved.
        /// </summary>
        private static Assembly ResolveResourcesFromFolder(object sender, ResolveEventArgs args)
        {
            string expectedassemblyname = "";
            lock (m_resolvelock)
            {
                expectedassemblyname = (args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", string.Empty));

                if (expectedassemblyname.Contains("XmlSerializers") || expectedassemblyname.ToLower().Contains(".resources"))
                    return null;

                string dllfilelocationtotry = "";
                // AssemblyDirectory scans the registry again on each resolve, and does so while
                // holding the lock.
                string file2 = AssemblyDirectory;
                if (File.Exists(file2 + @"/" + expectedassemblyname + ".dll"))
                {
                    dllfilelocationtotry = file2 + @"/" + expectedassemblyname + ".dll";
                }
                else
                {
                    Console.WriteLine("Cannot find dll: " + expectedassemblyname);
                }

                return Assembly.LoadFrom(dllfilelocationtotry);
            }
        }

        #endregion "Assembly Resolving"

        #region "OPCExpert Specific Functions Reading and Writing"

        /// <summary>
        /// Both start at DateTime.MinValue, so the first read and the first write always pass the
        /// one-second throttle.
        /// </summary>
        private static DateTime _LastRead = new DateTime();
        private static DateTime _LastWrite = new DateTime();
        private static Object oReadLock = new object();
        private static Object oWriteLock = new object();
        /// <summary>
        /// bGotOptions makes the read and write functions load options once per process; bLicenced
        /// keeps a positive licence result, while a negative result is checked again on every call.
        /// </summary>
        private static bool bGotOptions = false;
        private static bool bLicenced = false;
        /// <summary>
        /// Guards m_Resources while ReferenceCheck searches and extends it.
        /// </summary>
        private static Object ReferenceLock = new object();

        /// <summary>
        /// Reads one item and returns its value alone, or an error text. Under oReadLock it loads
        /// options once, checks the licence, throttles unlicensed callers, resolves the cached
        /// server and item through GetUniqueID, connects when needed and issues a single-item read.
        /// </summary>
        [ExcelFunction(
Description = "OPC EXPERT read allows reading to one item at a item",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static object OPCRead(string Computer, string Server, string ItemPath)
        {
            HookUPDllResolve();
            lock (oReadLock)
            {
                if (bGotOptions == false)
                {
                    GetOptions();
                    bGotOptions = true;
                }

                if (bLicenced == false) bLicenced = IsOPCExpertActivated();

                // Unlicensed calls pass only when more than one second has passed since the last
                // read that passed; reads at 0 s, 0.5 s and 1.2 s give a value, the throttle text,
                // then a value. _LastRead is shared by all three read functions, so they throttle
                // one another.
                if (bLicenced == true || (DateTime.Now - _LastRead).TotalSeconds > 1)
                {
                    _LastRead = DateTime.Now;

                    UAServer _UAserver = null;
                    UAItem _UAItem = null;
                    try
                    {
                        bool bAlreadyExisted2 = false;
                        string TagUniquIdentifier = GetUniqueID(Computer, Server, ItemPath, out _UAserver, out _UAItem, out bAlreadyExisted2);

                        if (!_UAserver.Connected)
                        {
                            AttemptConnect(_UAserver);
                        }
                        if (_UAserver.Connected)
                        {
                            // Item properties are not fetched before this read, unlike in
                            // OPCReadItem.
                            _UAserver.ReadItems(new List<EItem> { _UAItem});
                            
                            return _UAItem.Properties.Value;
                        }
                        else
                        {
                            return "Connection to OPC Expert failed.";

                        }


                    }
                    catch (Exception Exe)
                    {
                        return "Connection to OPC Expert failed. Exception: " + Exe.Message;
                    }

                }
                else
                {
                    return "Too many read requests were made. Use \"ReadItems\" function for multiple items at once.";
                }
            }
        }

        /// <summary>
        /// Same flow as OPCRead but returns a three-element row: value, quality from GetQuality,
        /// and source timestamp as a long time string. A newly created item has its properties
        /// fetched once before the read; errors return the message with 8 in the quality slot.
        /// </summary>
        [ExcelFunction(
Description = "OPC EXPERT read item allows reading to one item at a item",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static object[] OPCReadItem(string Computer, string Server, string ItemPath)
        {
            HookUPDllResolve();
            lock (oReadLock)
            {
                if (bGotOptions == false)
                {
                    GetOptions();
                    bGotOptions = true;
                }

                if (bLicenced == false) bLicenced = IsOPCExpertActivated();

                if (bLicenced == true || (DateTime.Now - _LastRead).TotalSeconds > 1)
                {
                    _LastRead = DateTime.Now;

                    UAServer _UAserver = null;
                    UAItem _UAItem = null;
                    try
                    {
                        bool bAlreadyExisted2 = false;
                        string TagUniquIdentifier = GetUniqueID(Computer, Server, ItemPath, out _UAserver, out _UAItem, out bAlreadyExisted2);

                        if (!_UAserver.Connected)
                        {
                            AttemptConnect(_UAserver);
                        }
                        if (_UAserver.Connected)
                        {
                            // Properties are fetched only when ReferenceCheck has just created the
                            // item.
                            if (!bAlreadyExisted2)
                            {
                                _UAserver.GetItemProperties(new List<EItem> { _UAItem});
                            }
                            _UAserver.ReadItems(new List<EItem> { _UAItem });

                            return new object[]{ _UAItem.Properties.Value, _UAItem.Properties.GetQuality(), _UAItem.Properties.SourceTimestamp.ToLongTimeString() };
                        }
                        else
                        {
                            // _UAItem was set by GetUniqueID before any failure, so its timestamp
                            // can be reused here. If GetUniqueID itself throws, _UAItem is still
                            // null and the handler below gives the current time instead.
                            return new object[] { "Connection to OPC Expert failed.", 8, _UAItem.Properties.SourceTimestamp.ToLongTimeString() };

                        }


                    }
                    catch (Exception Exe)
                    {
                        return new object[] { "Connection to OPC Expert failed. Exception: " + Exe.Message, 8, (_UAItem != null ? _UAItem.Properties.SourceTimestamp.ToLongTimeString() : DateTime.Now.ToLongTimeString()) };
                    }

                }
                else
                {
                    return new object[] { "Too many read requests were made. Use \"ReadItems\" function for multiple items at once.", 8, DateTime.Now.ToLongTimeString() };
                }
            }
        }

        /// <summary>
        /// Reads up to 15 items in one batch: the path list is split on sSeparator, each path is
        /// resolved through the cache, the properties of the whole batch are fetched when any item
        /// was new, and one ReadItems call serves them all. Returns one value, quality and
        /// timestamp row per item, or a single error row.
        /// </summary>
        [ExcelFunction(
Description = "OPC EXPERT read items allows reading to multiple items at once, a comma is used to seperate the item paths.",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static object[] OPCReadItems(string Computer, string Server, string ItemPaths)
        {
            HookUPDllResolve();
            lock (oReadLock)
            {
                if (bGotOptions == false)
                {
                    GetOptions();
                    bGotOptions = true;
                }

                if (bLicenced == false) bLicenced = IsOPCExpertActivated();

                if (bLicenced == true || (DateTime.Now - _LastRead).TotalSeconds > 1)
                {
                    _LastRead = DateTime.Now;
                    List<object> _return = new List<object>();

                    int i = 0;                    
                    UAServer _UAserver = null;
                    List<EItem> _UAItems = new List<EItem>();

                    // StringSplitOptions.None keeps empty entries, so with a comma separator
                    // "a,,b" gives three paths, the middle one empty.
                    List<string> ItemPathArray = ItemPaths.Split(new string[] { sSeparator }, StringSplitOptions.None).ToList();

                    bool blAtLeastOnePreviouslyExisted = false;
                    try
                    {    
                        for (i = 0; i < ItemPathArray.Count(); i++)
                        {
                            string sItemPath = ItemPathArray[i];

                            UAItem _UAItem = null;
                            string Server2 = Server.ToString();
                            string Computer2 = Computer.ToString();

                            bool bAlreadyExisted2 = false;
                            string TagUniquIdentifier = GetUniqueID(Computer2, Server2, sItemPath, out _UAserver, out _UAItem, out bAlreadyExisted2);

                            // Set true when this path's item was newly created by ReferenceCheck;
                            // one new item is enough for the whole batch to have its properties
                            // fetched below.
                            if (!bAlreadyExisted2) blAtLeastOnePreviouslyExisted = true;

                            // The limit is tested after GetUniqueID, so a sixteenth path is still
                            // resolved and cached before the loop stops; at most 15 items reach
                            // the read.
                            if (_UAItems.Count() > 14)
                            {
                                // Allows for up to 15 items at once.
                                break;
                            }
                            _UAItems.Add(_UAItem);
                            
                            // A connection attempt is made per path, but _UAserver ends as the
                            // server of the last resolved path, and that server performs the batch
                            // read below.
                            if (!_UAserver.Connected) AttemptConnect(_UAserver);

                        }

                        try
                        {
                            if (_UAserver.Connected)
                            {

                                if (blAtLeastOnePreviouslyExisted)
                                {                                    
                                    _UAserver.GetItemProperties(_UAItems);                         
                                }
                                _UAserver.ReadItems(_UAItems);
                                
                                // Results are taken from the same item objects that were passed to
                                // ReadItems, so the rows follow the path order.
                                foreach (UAItem _Item in _UAItems)
                                {

                                    _return.Add(new object[] { _Item.Properties.Value, _Item.Properties.GetQuality(), _Item.Properties.SourceTimestamp.ToLongTimeString() });
                                }

                                return _return.ToArray();
                            }
                            else
                            {
                                _return = new List<object>();
                                _return.Add(new object[] { "Connection to OPC Expert failed.", "", "" });
                                return _return.ToArray();
                            }

                        }
                        catch (Exception Exe)
                        {
                            _return = new List<object>();
                            _return.Add(new object[] { "Connection to OPC Expert failed. Exception: " + Exe.Message, "", "" });
                            return _return.ToArray();
                        }


                    }
                    catch (Exception Exe)
                    {
                        _return = new List<object>();
                        _return.Add(new object[] { "Connection to OPC Expert failed. Exception: " + Exe.Message, "", "" });
                        return _return.ToArray();
                    }
                }
                else
                {
                    var oReturnOnTicker = new object[] { "Too many read requests were made. Use \"ReadItems\" function for multiple items at once.", 8, DateTime.Now.ToLongTimeString() };
                    var _Returntemp = new List<object>();
                    _Returntemp.Add(oReturnOnTicker);
                    return _Returntemp.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds a base path by dropping the last 17 characters of the add-in folder and makes
        /// sure a Log Files folder exists there. If the executable's .config file exists under that
        /// base, it loads options and critical settings from Settings\Expert Configuration.xml and
        /// takes the list separator from the options. Errors inside the try are swallowed and
        /// earlier values stay in place; a folder shorter than 17 characters makes Substring throw
        /// to the caller.
        /// </summary>
        private static void GetOptions()
        {
            string sOfficial = AssemblyDirectory.Substring(0, AssemblyDirectory.Length - 17);
            string sLogPath = sOfficial+"Log Files";
            // The folder is created before the try block, so a failure to create it reaches the
            // caller.
            if (Directory.Exists(sLogPath) == false) Directory.CreateDirectory(sLogPath);

            try
            {
                // The opened configuration serves only as a test: HasFile is true when the
                // executable's .config file exists.
                System.Configuration.Configuration oConfiguration = ConfigurationManager.OpenExeConfiguration(sOfficial + "OPC Expert.exe");

                if (oConfiguration.HasFile)
                {
                    OptionsConfigFile = LoadOptionsConfiguration(sOfficial);

                    CriticalSettingsConfigFile = OpenConfigurationFile(sOfficial);

                    // The new separator applies to every later split in the process, including
                    // format strings and array values in GetValue.
                    sSeparator = OptionsConfigFile.ExcelSeparator;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps none, low, medium and high to the Off, Error, Warning and Debug filters; any other
        /// text, including other letter case, leaves the level unchanged.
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
        /// Writes up to 15 values in one batch: paths and values are split on sSeparator and paired
        /// by position, each value is converted to its item's data type, and one WriteItems call
        /// sends them all. Returns 0 when every status is good, 1 on any conversion, connection or
        /// write failure, and a text message when throttled.
        /// </summary>
        [ExcelFunction(
Description = "OPC EXPERT write values allows writing to multiple items at once, a comma is used to seperate the item paths and the value to write.",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static object OPCWriteValues(string Computer, string Server, string ItemPaths, string WriteValues)
        {
            HookUPDllResolve();
            lock (oWriteLock)
            {
                if (bGotOptions == false)
                {
                    GetOptions();
                    bGotOptions = true;
                }

                if (bLicenced == false) bLicenced = IsOPCExpertActivated();

                if (bLicenced == true || (DateTime.Now - _LastWrite).TotalSeconds > 1)
                {
                    _LastWrite = DateTime.Now;

                    int iError = 0;
                    int i = 0;
                    UAServer _UAserver = null;

                    List<string> ItemPathArray = ItemPaths.Split(new string[] { sSeparator }, StringSplitOptions.None).ToList();
                    // Values pair with paths by index; fewer values than paths makes the lookup
                    // throw, which the catch turns into 1, and extra values are ignored.
                    List<string> ItemValueArray = WriteValues.Split(new string[] { sSeparator }, StringSplitOptions.None).ToList();


                    List<ItemContainer> lItemContainersWrite = new List<ItemContainer>();


                    try
                    {
                        
                        for (i = 0; i < ItemPathArray.Count(); i++)
                        {
                            // The limit is tested before resolving, so here no sixteenth path is
                            // resolved.
                            if (lItemContainersWrite.Count() > 14)
                            {
                                // Allows for up to 15 items to be written at once.
                                break;
                            }

                            string sItemPath = ItemPathArray[i];
                            string sItemValue = ItemValueArray[i];

                            UAItem _UAItem = null;
                            string Server2 = Server.ToString();
                            string Computer2 = Computer.ToString();

                            bool bAlreadyExisted2 = false;
                            string TagUniquIdentifier = GetUniqueID(Computer2, Server2, sItemPath, out _UAserver, out _UAItem, out bAlreadyExisted2);


                            if (!_UAserver.Connected)
                            {
                                AttemptConnect(_UAserver);
                            }

                            if (_UAserver.Connected)
                            {
                                // New items need their properties fetched because the conversion
                                // below reads the item's DataType.
                                if (!bAlreadyExisted2)
                                {
                                    _UAserver.GetItemProperties(new List<EItem> { _UAItem });
                                }

                                object oValueTemp = null;
                                bool bFailed = false;
                                // The text is converted to the item's type, e.g. "12" for an Int32
                                // item becomes 12; a failure returns 1 at once, and since writes
                                // are only sent after the loop, nothing from this call has been
                                // written.
                                try
                                {
                                    Type _TypeConvert = _UAItem.Properties.DataType;
                                    oValueTemp = Interfaces.ConvertValueToType(_TypeConvert, sItemValue);
                                }
                                catch (Exception)
                                {
                                    if (oValueTemp == null)
                                    {
                                        bFailed = true;
                                    }
                                }
                                if (!bFailed)
                                {
                                    ItemContainer _Cont = new ItemContainer(_UAItem, oValueTemp, _UAItem.Properties.GetQuality(), _UAItem.Properties.SourceTimestamp);
                                    lItemContainersWrite.Add(_Cont);
                                }
                                else
                                {
                                    return 1;
                                }
                            }
                            else return 1;
                        }

                        // One batch write on the last resolved server; a result of 0 needs every
                        // returned status code to be good.
                        List<ItemContainer> _returner = _UAserver.WriteItems(lItemContainersWrite);
                       
                        if (_returner.All(x => Opc.Ua.StatusCode.IsGood(x.StatusCode)))
                            iError = 0;
                        else
                            iError = 1;
                    }
                    catch (Exception)
                    {

                        iError = 1;
                    }
                    // The result is an int on both success and failure paths; only the throttle
                    // path returns a string.
                    return iError;
                }
                else
                {
                    return "Too many write requests were made. Use \"WriteValues\" function for multiple items at once.";
                }
            }
        }

        /// <summary>
        /// Translates the computer, server and path given on the sheet into the host, server URL
        /// text and node path used by the cache, then resolves them through ReferenceCheck. The
        /// returned key is the raw computer and server text joined to the translated path; the
        /// callers shown keep it only in a local.
        /// </summary>
        private static string GetUniqueID(string sComputer, string sServer, string sItemPath, out UAServer _UAServ, out UAItem _UAItem, out bool bAlreadyExisted)
        {
            bool bIDNode = false;
            string sHost = "";
            string sSSlug = "";
            string sNewName = CommonInterfaces.Interfaces.TranslatePathToExpert(sComputer, sServer, sItemPath, sUAExpertSeperator,out sHost,out sSSlug, out bIDNode);
            ReferenceCheck(sHost, sSSlug, sNewName,bIDNode, out _UAServ, out _UAItem, out bAlreadyExisted);

            return sComputer + sServer + sNewName;
        }

        /// <summary>
        /// Find-or-create in m_Resources under ReferenceLock: the computer by browse path, the
        /// server by URL plus that computer's browse path, and the item by browse path alone. New
        /// objects are added to the cache; bAlreadyExisted is true only when the item was found,
        /// and a null item path resolves just the computer and server.
        /// </summary>
        private static void ReferenceCheck(string sComputer, string sServer, string sItemPath,bool bItemHadNodeIdAlready, out UAServer _UAServ, out UAItem _UAItem, out bool bAlreadyExisted)
        {
            lock (ReferenceLock)
            {
                bAlreadyExisted = false;

                string sCompTemp = sComputer;
                // The match is exact and case-sensitive, so "pc1" and "PC1" become two separate
                // computers.
                EComputer _UAComputer = m_Resources.FirstOrDefault(x => (x is EComputer) && (x as EComputer).BrowsePath == sCompTemp) as EComputer;

                if (_UAComputer == null)
                {
                    _UAComputer = new EComputer(null, sComputer);
                    m_Resources.Add(_UAComputer);
                }

                string sServerTemp = sServer;
                UAServer _UAserver = m_Resources.FirstOrDefault(x => (x is UAServer) && ((x as EServer).Url == sServerTemp && (x as EServer).Computer.BrowsePath == sCompTemp)) as UAServer;

                if (_UAserver == null)
                {
                    // A new server loads its client configuration file and gets a default session
                    // timeout of 10000 before it is cached; connecting is left to the caller.
                    _UAserver = new UAServer(_UAComputer, sServer);
                    var oConfig = _UAserver.LoadConfigurationFile();
                    oConfig.ClientConfiguration.DefaultSessionTimeout = 10000;
                    m_Resources.Add(_UAserver);
                }

                _UAServ = _UAserver;
                if (sItemPath == null)
                {
                    _UAItem = null;
                }
                else
                {
                    string sPathTemp = sItemPath;
                    // Items are matched by their browse path only.
                    UAItem _UAUAItem = m_Resources.FirstOrDefault(x => (x is UAItem) && ((x as UAItem).BrowsePath == sPathTemp)) as UAItem;
                    bAlreadyExisted = true;
                    if (_UAUAItem == null)
                    {
                        bAlreadyExisted = false;
                        ReferenceDescription _ItemReference = null;
                        // Plain paths become string node ids in namespace index 2, e.g.
                        // "Line1.Temp" becomes ns=2;s=Line1.Temp; paths the translator flagged as
                        // node ids are parsed as given, e.g. "ns=3;i=1001".
                        if (!bItemHadNodeIdAlready)
                        {
                            _ItemReference = new ReferenceDescription()
                            {
                                NodeId = new ExpandedNodeId(sItemPath, 2),
                                BrowseName = new QualifiedName(sItemPath),
                                DisplayName = new LocalizedText(sItemPath)
                            };
                        }
                        else
                        {
                            _ItemReference = new ReferenceDescription()
                            {
                                NodeId = new ExpandedNodeId(sItemPath),
                                BrowseName = new QualifiedName(sItemPath),
                                DisplayName = new LocalizedText(sItemPath)
                            };
                        }
                        _UAUAItem = new UAItem(_UAServ, _ItemReference);
                        m_Resources.Add(_UAUAItem);
                    }

                    _UAItem = _UAUAItem;
                }
            }
        }




        #endregion "OPCExpert Specific Functions Reading and Writing"

        #region "OPCExpert Specific Functions Historical"

        /// <summary>
        /// Reads raw history for one or more items and lays it out as a 2-D array. The format
        /// string picks the columns (q status, v value, t/tt/ttt time, array(n), allonerow); a
        /// reversed time range is read forward and the output reversed back, and bound markers are
        /// skipped. Either each item gets its own column block with a blank separator column, or
        /// allonerow merges all items on a shared sorted timestamp axis. Errors are swallowed and
        /// the array built so far, possibly empty, is returned.
        /// </summary>
        [ExcelFunction(
Description = "OPC EXPERT Historical Raw read. The raw data will be return between the time frame provided.",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static object[,] OPCExpertRaw(string Computer, string server, string items, string StartTime, string EndTime, int MaxValues, string Format, string EmptyValueDisplay, bool bIncludeBounds)
        {
            HookUPDllResolve();

            // Same 17-character trim as GetOptions gives the base for Log Files; this function's
            // own log folder sits beneath it.
            string sOfficial = AssemblyDirectory.Substring(0, AssemblyDirectory.Length - 17);
            string sLogPath = sOfficial + "Log Files";
            if (Directory.Exists(sLogPath) == false) Directory.CreateDirectory(sLogPath);

            string sParentLog = Path.Combine(sLogPath, "ExpertUDF Logs");

            try
            {
                // A failure to set up logging is ignored, so the read still runs.
                LogTrace.Initialize(sParentLog, "ExpertUDF Logs");
            }
            catch (Exception)
            {
            }
            // Paired markers at start and end bracket each call in the log.
            LogTrace.WriteImportantInfo("23042801");

            // Empty result that is returned when anything below fails before an array is built.
            object[,] oValues = new object[0, 0];

            GetOptions();
            // StoreNonValues counts the columns each item gets in the per-item layout, not
            // counting the separator column; sArrayList keeps their order.
            int StoreNonValues = 0;
            string[] FormatArray = Format.Split(new string[] { sSeparator }, StringSplitOptions.None);

            bool bArrayFormat = false;
            int iArrayIndex = 0;
            bool bAllOnOneRow = false;
            var sArrayList = new List<string>();

            bool bIncludeTimeStamps = false;
            bool TimeFormat = true, bMilli = false, bIncludeStatusCode = false;

            // Tokens are trimmed and lower-cased for matching but stored as written; the output
            // switches trim and lower-case them again.
            foreach (string sFormat in FormatArray)
            {
                switch (sFormat.Trim().ToLower())
                {
                    case "allonerow":
                        {
                            bAllOnOneRow = true;         // all values, one row
                            break;
                        }

                    // A "q" that comes after "allonerow" is dropped, but one before it is still
                    // stored; the one-row layout never reads sArrayList.
                    case "q":
                        {
                            if (!bAllOnOneRow)
                            {
                                sArrayList.Add(sFormat);
                                StoreNonValues += 1;
                            }
                            break;
                        }

                    case "v":
                        {
                            sArrayList.Add(sFormat);
                            StoreNonValues += 1;
                            break;
                        }

                    // A time token seen before any other stored token sets bIncludeStatusCode,
                    // which in the one-row layout puts the time column first; otherwise time goes
                    // after the item columns.
                    case "t":
                        {
                            bIncludeTimeStamps = true;
                            if (sArrayList.Count == 0) bIncludeStatusCode = true;
                            sArrayList.Add(sFormat);
                            // TimeFormat is shared by every time column, so the last t, tt or ttt
                            // token decides it; t and ttt cells both go through
                            // SetTimeInformation.
                            TimeFormat = true;
                            StoreNonValues += 1;
                            break;
                        }

                    case "tt":
                        {
                            bIncludeTimeStamps = true;
                            if (sArrayList.Count == 0) bIncludeStatusCode = true;
                            sArrayList.Add(sFormat);
                            TimeFormat = false;
                            StoreNonValues += 1;
                            break;
                        }

                    // Nothing clears bMilli, so once ttt appears every t and ttt cell gets
                    // time-of-day with milliseconds.
                    case "ttt":
                        {
                            bIncludeTimeStamps = true;
                            if (sArrayList.Count == 0) bIncludeStatusCode = true;
                            sArrayList.Add(sFormat);
                            TimeFormat = true;
                            bMilli = true;
                            StoreNonValues += 1;
                            break;
                        }

                    default:
                        {
                            // array(n) picks the n-th element, counted from 1, of delimited
                            // values: "array(3)" splits into "3)", the ')' is removed, 3 parses
                            // and becomes index 2; n of 0 or less gives index 0. A non-number
                            // between the brackets leaves array mode off.
                            if (sFormat.ToLower().Contains("array("))
                            {
                                string[] oSplits = sFormat.Split(new char[] { '(' });
                                if (int.TryParse(oSplits[1].Remove(oSplits[1].Length - 1, 1), out iArrayIndex))
                                {
                                    if (iArrayIndex > 0)
                                        iArrayIndex -= 1;
                                    else
                                        iArrayIndex = 0;
                                    bArrayFormat = true;
                                }
                            }

                            break;
                        }
                }
            }



            try
            {
                // Only the first path goes through translation and ReferenceCheck, to obtain the
                // server; the items are built below from the raw path texts and are not cached, so
                // each history read creates fresh item objects.
                string[] aItemPaths = items.Split(new string[] { sSeparator }, StringSplitOptions.None);
                UAServer _UAServer = null;
                UAItem _tempitemuaRAW;
                bool bIDNode = false;
                string sHost = "";
                string sSSlug = "";
                string sPathTemp = CommonInterfaces.Interfaces.TranslatePathToExpert(Computer, server, aItemPaths[0], "->", out sHost, out sSSlug, out bIDNode);


                bool bAlreadyExisted = false;
                ReferenceCheck(sHost, sSSlug, sPathTemp, bIDNode, out _UAServer, out _tempitemuaRAW, out bAlreadyExisted);
                AttemptConnect(_UAServer);


                List<EItem> _UAItems = new List<EItem>();
                foreach (string s in aItemPaths)
                {
                    string sUA = s.ToString();


                    // Paths starting with "ns=" are parsed as node ids; others become string ids
                    // in namespace index 2, the same rule ReferenceCheck uses.
                    if (sUA.Length > 2 && sUA.Substring(0, 3) == "ns=")
                    {
                        ReferenceDescription oReferenceDescription = new ReferenceDescription
                        {
                            NodeId = new ExpandedNodeId(sUA),
                            BrowseName = new QualifiedName(sUA),
                            DisplayName = new LocalizedText(sUA)
                        };
                        UAItem oTempitemua = new UAItem(_UAServer, oReferenceDescription);
                        _UAItems.Add(oTempitemua);
                    }
                    else
                    {
                        ReferenceDescription oReferenceDescription = new ReferenceDescription
                        {
                            NodeId = new ExpandedNodeId(sUA, 2),
                            BrowseName = new QualifiedName(sUA),
                            DisplayName = new LocalizedText(sUA)
                        };
                        UAItem oTempitemua = new UAItem(_UAServer, oReferenceDescription);
                        _UAItems.Add(oTempitemua);
                    }
                }
                DateTime oStartTimeCTsT = new DateTime();
                DateTime oEndTimeCTsT = new DateTime();
                double dTemp = 0;

                // A number is taken as an Excel serial date and converted with FromOADate, so a
                // date cell passed by value works; other text goes to DateTime.Parse, and a parse
                // failure ends the call with the empty array.
                if (double.TryParse(StartTime, out dTemp)) oStartTimeCTsT = DateTime.FromOADate(dTemp); else oStartTimeCTsT = DateTime.Parse(StartTime);
                if (double.TryParse(EndTime, out dTemp)) oEndTimeCTsT = DateTime.FromOADate(dTemp); else oEndTimeCTsT = DateTime.Parse(EndTime);

                bool bSwitched = false;

                // A reversed range is read forward, and bSwitched makes the output run from the
                // given start to the given end, newest first.
                if (oStartTimeCTsT > oEndTimeCTsT)
                {
                    DateTime TempSwitch = oStartTimeCTsT;
                    oStartTimeCTsT = oEndTimeCTsT;
                    oEndTimeCTsT = TempSwitch;
                    bSwitched = true;
                }

                try
                {
                    var oHistoryReadObject = new ReadRawModifiedDetails();


                    oHistoryReadObject = new ReadRawModifiedDetails
                    {
                        ReturnBounds = bIncludeBounds,
                        IsReadModified = false,
                        StartTime = oStartTimeCTsT,
                        EndTime = oEndTimeCTsT
                    };
                    // A MaxValues of 0 leaves NumValuesPerNode at its default of 0, which OPC UA
                    // treats as no per-node limit.
                    if (MaxValues != 0) oHistoryReadObject.NumValuesPerNode = (uint)MaxValues;
                    // Request times are sent in UTC; returned timestamps are turned back with
                    // ToLocalTime when they are written.
                    oHistoryReadObject.StartTime = oHistoryReadObject.StartTime.ToUniversalTime();
                    oHistoryReadObject.EndTime = oHistoryReadObject.EndTime.ToUniversalTime();

                    // Properties are fetched first because GetValue needs each item's DataType.
                    _UAServer.GetItemProperties(_UAItems);
                    if (!_UAServer.Connected) AttemptConnect(_UAServer);

                    object o = _UAServer.HistoryRead(_UAItems, oHistoryReadObject);

                    var oHistoricalValues = o as List<HistoricalValues>;
                    // Length of the longest update list across items; it sets the row count when
                    // MaxValues is 0.
                    int iMaxValuesLength = 0;
                    foreach (var oHisValue in oHistoricalValues)
                    {
                        List<ItemContainer> oItemContainers2 = oHisValue.Updates;
                        if (oItemContainers2.Count > iMaxValuesLength) iMaxValuesLength = oItemContainers2.Count;
                    }

                    if (!bAllOnOneRow)
                    {
                        // The caller's empty-value text is discarded in this layout, so missing
                        // cells are written as empty strings.
                        EmptyValueDisplay = "";
                        if (MaxValues != 0)
                        {
                            // Each item gets StoreNonValues columns plus one separator, so format
                            // "v,t" with two items gives 2 x (2 + 1) = 6 columns: the first item
                            // in 0-1, blank 2, the second item in 3-4, blank 5.
                            oValues = new object[MaxValues, ((StoreNonValues + 1) * oHistoricalValues.Count)];
                            iMaxValuesLength = MaxValues;
                        }
                        else
                            oValues = new object[iMaxValuesLength, ((StoreNonValues + 1) * oHistoricalValues.Count)];
                        int iSecondLoop = 0;
                        foreach (HistoricalValues oHisValue in oHistoricalValues)
                        {
                            int ofirst = 0;
                            List<ItemContainer> oItemContainers = oHisValue.Updates;

                            if (bSwitched)
                            {
                                // List.Reverse works in place on the update list held by the
                                // result.
                                oItemContainers.Reverse();
                            }

                            // Row loop over the common length; ofirst is the output row and only
                            // advances for written rows, so a skipped bound moves later values up
                            // one row and leaves a null row at the bottom.
                            for (int iRow = 0; iRow < iMaxValuesLength; iRow++)
                            {
                                if (oItemContainers.Count > iRow)
                                {
                                    var oItemContainerValue = oItemContainers[iRow];
                                    // A skipped bound also skips the separator write and the
                                    // MaxValues check for that step.
                                    if (oItemContainerValue.StatusCode == _startedquality || oItemContainerValue.StatusCode == _stopquality)
                                    {

                                        continue;  //a bound was read - don't write anything at all.
                                    }
                                    else
                                    {
                                        int jsecond = 0;
                                        foreach (var item in sArrayList)
                                        {
                                            switch (item.Trim().ToLower())
                                            {
                                                case "q":
                                                    {
                                                        oValues[ofirst, iSecondLoop + jsecond] = oItemContainerValue.StatusCode.ToString();
                                                        jsecond += 1;
                                                        break;
                                                    }
                                                case "v":
                                                    {
                                                        // GetValue gets the item's DataType so array(n) can
                                                        // parse delimited values.
                                                        oValues[ofirst, iSecondLoop + jsecond] = GetValue(oItemContainerValue.Value, bArrayFormat, iArrayIndex, oItemContainerValue.Item.Properties.DataType, EmptyValueDisplay);
                                                        jsecond += 1;
                                                        break;
                                                    }
                                                case "t":
                                                case "ttt":
                                                    {
                                                        // SetTimeInformation formats with the shared
                                                        // TimeFormat and bMilli flags.
                                                        oValues[ofirst, iSecondLoop + jsecond] = SetTimeInformation(oItemContainerValue.SourceTimeStamp.ToLocalTime(), TimeFormat, bMilli);
                                                        jsecond += 1;
                                                        break;
                                                    }
                                                case "tt":
                                                    {
                                                        oValues[ofirst, iSecondLoop + jsecond] = oItemContainerValue.SourceTimeStamp.ToLocalTime();
                                                        jsecond += 1;
                                                        break;
                                                    }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Past the end of this item's updates: q, v and t cells get
                                    // the empty text; tt and ttt have no case here and stay null.
                                    int jsecond = 0;
                                    foreach (var item in sArrayList)
                                    {
                                        switch (item.Trim().ToLower())
                                        {
                                            case "q":
                                                {
                                                    oValues[ofirst, iSecondLoop + jsecond] = EmptyValueDisplay;
                                                    jsecond += 1;
                                                    break;
                                                }
                                            case "v":
                                                {
                                                    oValues[ofirst, iSecondLoop + jsecond] = EmptyValueDisplay;
                                                    jsecond += 1;
                                                    break;
                                                }
                                            case "t":
                                                {
                                                    oValues[ofirst, iSecondLoop + jsecond] = EmptyValueDisplay;
                                                    jsecond += 1;
                                                    break;
                                                }
                                        }
                                    }
                                }
                                // Separator column after this item's block, set to an empty string
                                // in each written row.
                                oValues[ofirst, iSecondLoop + StoreNonValues] = "";
                                ofirst += 1;
                                // With MaxValues set, this item stops once that many rows are
                                // written.
                                if (MaxValues != 0) if (ofirst == MaxValues) break;
                            }
                            // Moves to the next item's block: its own columns plus the separator.
                            iSecondLoop = iSecondLoop + StoreNonValues + 1;
                        }
                    }
                    else
                    {
                        // One-row layout: one column per item plus one for time; the extra column
                        // is always added and stays null when no time token was given.
                        int iAmtValues = _UAItems.Count();
                        bool bSomethingFishy = true;
                        if (bSomethingFishy) iAmtValues += 1;

                        int iSizeItems = iMaxValuesLength;
                        oValues = new object[iSizeItems, iAmtValues];
                        int ifirst = 0;
                        int isecond = 0;


                        if (bIncludeTimeStamps)
                        {
                            if (bIncludeStatusCode)
                            {
                                isecond += 1;
                            }
                        }
                        // SortedList keyed by source timestamp builds the union of all items'
                        // timestamps in ascending order; each new row starts with the empty text
                        // for every item, and equal timestamps from different items share one row.
                        var dDictionary = new System.Collections.Generic.SortedList<DateTime, object[]>();

                        foreach (HistoricalValues oHisValue in oHistoricalValues)
                        {
                            List<ItemContainer> oItemContainers = oHisValue.Updates;

                            foreach (ItemContainer oItem in oItemContainers)
                            {
                                if (!dDictionary.ContainsKey(oItem.SourceTimeStamp))
                                {
                                    object[] oTemparray = new object[oHistoricalValues.Count];
                                    for (int oIntTemp = 0; oIntTemp < oHistoricalValues.Count; oIntTemp++)
                                    {
                                        oTemparray[oIntTemp] = EmptyValueDisplay;
                                    }
                                    dDictionary.Add(oItem.SourceTimeStamp, oTemparray);
                                }
                            }
                        }
                        // The array is made again with one row per distinct timestamp, replacing
                        // the size set above.
                        oValues = new object[dDictionary.Count(), iAmtValues];

                        for (int iSlot = 0; iSlot < oHistoricalValues.Count; iSlot++)
                        {
                            HistoricalValues oHisValue = oHistoricalValues[iSlot];
                            List<ItemContainer> oItemContainers = oHisValue.Updates;
                            foreach (ItemContainer oItem in oItemContainers)
                            {
                                if (dDictionary.ContainsKey(oItem.SourceTimeStamp))
                                {
                                    // Cell for result iSlot at this timestamp; when one result has
                                    // two updates with the same timestamp, the later one is kept.
                                    dDictionary[oItem.SourceTimeStamp][iSlot] = GetValue(oItem.Value, bArrayFormat, iArrayIndex, oItem.Item.Properties.DataType, EmptyValueDisplay);
                                }
                                else
                                {
                                    LogTrace.WriteError("20091810 - There was a problem trying to format Raw all in one row.");
                                }

                            }
                        }

                        if (bSwitched)
                        {
                            // Enumerable.Reverse yields the sorted entries newest first without
                            // changing the list.
                            IEnumerable<KeyValuePair<DateTime, object[]>> revD = dDictionary.Reverse();
                            ifirst = 0;
                            isecond = 0;
                            foreach (KeyValuePair<DateTime, object[]> _KeyPakOut in revD)
                            {
                                isecond = 0;
                                // The time column goes first when bIncludeStatusCode is set and
                                // after the item columns otherwise: format "t,v" with two items
                                // gives time, A, B, while "v,t" gives A, B, time.
                                if (bIncludeTimeStamps)
                                {
                                    if (bIncludeStatusCode)
                                    {
                                        oValues[ifirst, isecond] = SetTimeInformation(_KeyPakOut.Key.ToLocalTime(), TimeFormat, bMilli);
                                        isecond += 1;
                                    }
                                    // Item cells follow the order of the results returned by
                                    // HistoryRead.
                                    foreach (object oAdd in _KeyPakOut.Value)
                                    {
                                        oValues[ifirst, isecond] = oAdd;
                                        isecond += 1;
                                    }

                                    if (!bIncludeStatusCode)
                                    {
                                        oValues[ifirst, isecond] = SetTimeInformation(_KeyPakOut.Key.ToLocalTime(), TimeFormat, bMilli);
                                        isecond += 1;
                                    }
                                }
                                else
                                {
                                    foreach (object oAdd in _KeyPakOut.Value)
                                    {
                                        oValues[ifirst, isecond] = oAdd;
                                        isecond += 1;
                                    }
                                }
                                ifirst += 1;
                            }
                        }
                        else
                        {
                            ifirst = 0;
                            isecond = 0;
                            foreach (KeyValuePair<DateTime, object[]> _KeyPakOut in dDictionary)
                            {
                                isecond = 0;
                                if (bIncludeTimeStamps)
                                {
                                    if (bIncludeStatusCode)
                                    {
                                        oValues[ifirst, isecond] = SetTimeInformation(_KeyPakOut.Key.ToLocalTime(), TimeFormat, bMilli);
                                        isecond += 1;
                                    }
                                    foreach (object oAdd in _KeyPakOut.Value)
                                    {
                                        // Forward fill: a cell holding the marker text compared
                                        // here takes the value from the row above in the same
                                        // column, and in the first row becomes null. With items A
                                        // at t1 only and B at t2 only, and the marker as the
                                        // empty-value text, the rows become t1: A1, null and t2:
                                        // A1, B2. Only this ascending branch with timestamps does
                                        // this.
                                        if (oAdd.ToString() == "OPCExpertLastValue" && ifirst != 0)
                                            oValues[ifirst, isecond] = oValues[ifirst - 1, isecond];
                                        else if (oAdd.ToString() == "OPCExpertLastValue" && ifirst == 0)
                                            oValues[ifirst, isecond] = null;
                                        else
                                            oValues[ifirst, isecond] = oAdd;

                                        isecond += 1;
                                    }

                                    if (!bIncludeStatusCode)
                                    {
                                        oValues[ifirst, isecond] = SetTimeInformation(_KeyPakOut.Key.ToLocalTime(), TimeFormat, bMilli);
                                        isecond += 1;
                                    }
                                }
                                else
                                {
                                    foreach (object oAdd in _KeyPakOut.Value)
                                    {
                                        oValues[ifirst, isecond] = oAdd;
                                        isecond += 1;
                                    }
                                }
                                ifirst += 1;
                            }

                        }
                    }

                }
                catch (Exception)
                {
                }



            }
            catch (Exception)
            {

            }

            // Unlicensed results keep only their first 100 rows; the licence check runs here on
            // every call.
            if (!IsOPCExpertActivated())
            {
                if (oValues.GetLength(0) > 100)
                {
                    oValues = ResizeArray(oValues, 100, oValues.GetLength(1));
                }
            }

            LogTrace.WriteImportantInfo("23042802");

            return oValues;
        }

        /// <summary>
        /// With both flags, returns only the time of day as "h:mm:ss.fff tt", e.g. 2:05:09.123 PM;
        /// with auto format alone, short date plus long time in the current culture; otherwise the
        /// DateTime itself, which Excel receives as a date value.
        /// </summary>
        private static object SetTimeInformation(System.DateTime _Time, bool bAutoFormatTime, bool bIncludeMilliseconds)
        {
            if (bAutoFormatTime && bIncludeMilliseconds)
                return _Time.ToString("h:mm:ss.fff tt");
            else if (bAutoFormatTime)
                return _Time.ToLocalTime().ToShortDateString() + " " + _Time.ToLocalTime().ToLongTimeString();
            else
                return _Time;
        }

        /// <summary>
        /// Copies the overlapping top-left block into a new array of the requested size, and cells
        /// outside the source stay null; a 250 x 3 array cut to 100 x 3 keeps rows 0 to 99.
        /// </summary>
        private static object[,] ResizeArray(object[,] original, int rows, int cols)
        {
            object[,] newArray = new object[rows, cols];
            int minRows = Math.Min(rows, original.GetLength(0));
            int minCols = Math.Min(cols, original.GetLength(1));
            for (int i = 0; i < minRows; i++)
            {
                for (int j = 0; j < minCols; j++)
                    newArray[i, j] = original[i, j];
            }
            return newArray;
        }

        /// <summary>
        /// Reads aggregated history, asking the server for the named aggregate over intervals of
        /// Interval milliseconds, with the same path resolution, time-range handling and two output
        /// layouts as OPCExpertRaw. There is no row limit, null values get the caller's empty text
        /// in each cell, and timestamps carry milliseconds when the interval is under one second.
        /// Errors are swallowed and the array built so far is returned.
        /// </summary>
        [ExcelFunction(
Description = "OPC EXPERT Historical Processed read. Depending on the aggregate the data will be processed on between the time frame provided.",
Category = "OPC Expert Functions",
HelpTopic = "https://www.help.example")]
        public static object[,] OPCExpertProcessed(string Computer, string Server, string Items, string StartTime, string EndTime, int Interval, string Format, string sAggregate, string sEmptyValueDisplay)
        {
            // The forward-fill marker is not supported here, so it is turned into an empty string
            // up front.
            if (sEmptyValueDisplay == "OPCExpertLastValue") sEmptyValueDisplay = "";
            HookUPDllResolve();
            GetOptions();
            // Fixed at 0, so the row count always comes from the longest result list.
            int MaxValues = 0;

            object[,] oValues = new object[0, 0];

            // Here StoreNonValues counts only q and ttt tokens; v, t, tt and 24t are stored in
            // sArrayList without widening the block.
            int StoreNonValues = 0;
            string[] FormatArray = Format.Split(new string[] { sSeparator }, StringSplitOptions.None);

            bool bArrayFormat = false;
            int iArrayIndex = 0;

            bool bAllOnOneRow = false;
            var sArrayList = new List<string>();

            bool bIncludeTimeStamps = false;
            bool TimeFormat = false;
            bool bIncludeStatusCode = false;
            foreach (string sFormat in FormatArray)
            {
                switch (sFormat.Trim().ToLower())
                {
                    case "allonerow":
                        {
                            bAllOnOneRow = true;         // all values, one row
                            break;
                        }

                    case "q":
                        {
                            if (!bAllOnOneRow)
                            {
                                sArrayList.Add(sFormat);
                                StoreNonValues += 1;
                            }
                            break;
                        }

                    case "v":
                        {
                            sArrayList.Add(sFormat);
                            break;
                        }

                    case "t":
                        {
                            bIncludeTimeStamps = true;
                            if (sArrayList.Count == 0) bIncludeStatusCode = true;
                            TimeFormat = true;
                            sArrayList.Add(sFormat);
                            break;
                        }

                    case "tt":
                        {
                            bIncludeTimeStamps = true;
                            if (sArrayList.Count == 0) bIncludeStatusCode = true;
                            TimeFormat = false;
                            sArrayList.Add(sFormat);
                            break;
                        }

                    case "ttt":
                        {
                            bIncludeTimeStamps = true;
                            if (sArrayList.Count == 0) bIncludeStatusCode = true;
                            sArrayList.Add(sFormat);
                            TimeFormat = true;
                            StoreNonValues += 1;
                            break;
                        }

                    // 24t sets the timestamp flags and is stored, but the per-item switch has no
                    // case that writes it.
                    case "24t":
                        {
                            bIncludeTimeStamps = true;
                            if (sArrayList.Count == 0) bIncludeStatusCode = true;
                            sArrayList.Add(sFormat);
                            break;
                        }

                    default:
                        {
                            if (sFormat.ToLower().Contains("array("))
                            {
                                string[] oSplits = sFormat.Split(new char[] { '(' });
                                if (int.TryParse(oSplits[1].Remove(oSplits[1].Length - 1, 1), out iArrayIndex))
                                {
                                    if (iArrayIndex > 0)
                                        iArrayIndex -= 1;
                                    else
                                        iArrayIndex = 0;
                                    bArrayFormat = true;
                                }
                            }
                            break;
                        }
                }
            }

            try
            {
                string[] aItemPaths = Items.Split(new string[] { sSeparator }, StringSplitOptions.None);
                UAServer _UAServer = null;
                UAItem _tempitemuaRAW;
                bool bIDNode = false;
                string sHost = "";
                string sSSlug = "";
                string sPathTemp = CommonInterfaces.Interfaces.TranslatePathToExpert(Computer, Server, aItemPaths[0], "->", out sHost, out sSSlug, out bIDNode);
                bool bAlreadyExisted = false;
                ReferenceCheck(sHost, sSSlug, sPathTemp, bIDNode, out _UAServer, out _tempitemuaRAW, out bAlreadyExisted);

                if (!_UAServer.Connected)
                {
                    AttemptConnect(_UAServer);
                }


                List<EItem> _UAItems = new List<EItem>();
                foreach (string s in aItemPaths)
                {
                    string sUA = s.ToString();
                    if (sUA.Length > 2 && sUA.Substring(0, 3) == "ns=")
                    {
                        ReferenceDescription oReferenceDescription = new ReferenceDescription
                        {
                            NodeId = new ExpandedNodeId(sUA),
                            BrowseName = new QualifiedName(sUA),
                            DisplayName = new LocalizedText(sUA)
                        };
                        UAItem oTempitemua = new UAItem(_UAServer, oReferenceDescription);
                        _UAItems.Add(oTempitemua);
                    }
                    else
                    {
                        ReferenceDescription oReferenceDescription = new ReferenceDescription
                        {
                            NodeId = new ExpandedNodeId(sUA, 2),
                            BrowseName = new QualifiedName(sUA),
                            DisplayName = new LocalizedText(sUA)
                        };
                        UAItem oTempitemua = new UAItem(_UAServer, oReferenceDescription);
                        _UAItems.Add(oTempitemua);
                    }
                }
                DateTime oStartTimeCTsT = new DateTime();
                DateTime oEndTimeCTsT = new DateTime();
                double dTemp = 0;

                if (double.TryParse(StartTime, out dTemp)) oStartTimeCTsT = DateTime.FromOADate(dTemp); else oStartTimeCTsT = DateTime.Parse(StartTime);
                if (double.TryParse(EndTime, out dTemp)) oEndTimeCTsT = DateTime.FromOADate(dTemp); else oEndTimeCTsT = DateTime.Parse(EndTime);

                bool bSwitched = false;

                if (oStartTimeCTsT > oEndTimeCTsT)
                {
                    DateTime TempSwitch = oStartTimeCTsT;
                    oStartTimeCTsT = oEndTimeCTsT;
                    oEndTimeCTsT = TempSwitch;
                    bSwitched = true;
                }

                try
                {
                    // ProcessingInterval is in milliseconds, as OPC UA defines it; sloped
                    // extrapolation is turned off, and UseServerCapabilitiesDefaults is then set
                    // so the server applies its own aggregate defaults.
                    Opc.Ua.HistoryReadDetails oHistoryReadObject = new ReadProcessedDetails();

                    ((ReadProcessedDetails)oHistoryReadObject).StartTime = oStartTimeCTsT.ToUniversalTime();
                    ((ReadProcessedDetails)oHistoryReadObject).EndTime = oEndTimeCTsT.ToUniversalTime();
                    ((ReadProcessedDetails)oHistoryReadObject).ProcessingInterval = Interval;
                    ((ReadProcessedDetails)oHistoryReadObject).AggregateConfiguration.UseSlopedExtrapolation = false;


                    // The aggregate is picked by exact, case-sensitive browse name among those the
                    // server reports, e.g. "Average", and the last match wins. With no match the
                    // placeholder stays a plain object, the cast gives null, and the resulting
                    // exception is swallowed below, so an empty array is returned.
                    var oAggObject = new object();

                    foreach(Opc.Ua.INode _AnAgg in _UAServer.ReturnSupportedAggregates())
                    {
                        if(_AnAgg.BrowseName.Name == sAggregate)
                        {
                            oAggObject = _AnAgg;
                        }
                    }

                    // One aggregate entry per item, since the request pairs aggregates with nodes
                    // by position.
                    for (int i = 0; i < _UAItems.Count(); i++)
                    {
                        ((ReadProcessedDetails)oHistoryReadObject).AggregateType.Add((Opc.Ua.NodeId)(oAggObject as Opc.Ua.INode).NodeId);
                    }
                    ((ReadProcessedDetails)oHistoryReadObject).AggregateConfiguration.UseServerCapabilitiesDefaults = true;

                    object o = _UAServer.HistoryRead(_UAItems, oHistoryReadObject);
                    var oHistoricalValues = o as List<HistoricalValues>;


                    int iMaxValuesLength = 0;
                    foreach (var oHisValue in oHistoricalValues)
                    {
                        List<ItemContainer> oItemContainers2 = oHisValue.Updates;
                        if (oItemContainers2.Count > iMaxValuesLength) iMaxValuesLength = oItemContainers2.Count;
                    }

                    if (!bAllOnOneRow)
                    {
                        if (MaxValues != 0)
                            oValues = new object[MaxValues, ((StoreNonValues + 1) * oHistoricalValues.Count)];
                        else
                            oValues = new object[iMaxValuesLength, ((StoreNonValues + 1) * oHistoricalValues.Count)];
                        int iSecondLoop = 0;
                        foreach (HistoricalValues oHisValue in oHistoricalValues)
                        {
                            int ofirst = 0;
                            List<ItemContainer> oItemContainers = oHisValue.Updates;

                            if (bSwitched)
                            {
                                oItemContainers.Reverse();

                            }
                            // This loop walks only the item's own updates, so a shorter item
                            // leaves null cells at the bottom of its block.
                            foreach (ItemContainer oItemContainerValue in oItemContainers)
                            {
                                // Bounds should never be shown to a user.
                                if (oItemContainerValue.StatusCode == _startedquality || oItemContainerValue.StatusCode == _stopquality)
                                {
                                    continue;  //a bound was read - don't write anything at all.
                                }
                                else
                                {
                                    int jsecond = 0;
                                    foreach (var item in sArrayList)
                                    {
                                        switch (item.Trim().ToLower())
                                        {
                                            case "q":
                                                {
                                                    oValues[ofirst, iSecondLoop + jsecond] = oItemContainerValue.StatusCode.ToString();
                                                    jsecond += 1;
                                                    break;
                                                }
                                            case "v":
                                                {
                                                    // A null value gets the caller's empty-value text
                                                    // directly.
                                                    if (oItemContainerValue.Value == null)
                                                    {
                                                        oValues[ofirst, iSecondLoop + jsecond] = sEmptyValueDisplay;
                                                    }
                                                    else
                                                    {
                                                        oValues[ofirst, iSecondLoop + jsecond] = GetValue(oItemContainerValue.Value, bArrayFormat, iArrayIndex, oItemContainerValue.Item.Properties.DataType, sEmptyValueDisplay);
                                                    }
                                                    jsecond += 1;
                                                    break;
                                                }
                                            case "t":
                                                {
                                                    if (TimeFormat)
                                                    {
                                                        // Intervals over 999 ms use short date plus long
                                                        // time; shorter ones use yyyy-MM-dd HH:mm:ss.fff so
                                                        // sub-second steps stay apart, e.g. a 250 ms
                                                        // interval shows .000, .250 and .500.
                                                        if (Interval > 999)
                                                        {
                                                            oValues[ofirst, iSecondLoop + jsecond] = oItemContainerValue.SourceTimeStamp.ToLocalTime().ToShortDateString() + " " + oItemContainerValue.SourceTimeStamp.ToLocalTime().ToLongTimeString();
                                                        }
                                                        else
                                                        {
                                                            string sFormate = "yyyy-MM-dd HH:mm:ss.fff";
                                                            oValues[ofirst, iSecondLoop + jsecond] = oItemContainerValue.SourceTimeStamp.ToLocalTime().ToString(sFormate);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        oValues[ofirst, iSecondLoop + jsecond] = oItemContainerValue.SourceTimeStamp.ToLocalTime();
                                                    }

                                                    jsecond += 1;
                                                    break;
                                                }
                                            case "tt":
                                                {
                                                    oValues[ofirst, iSecondLoop + jsecond] = oItemContainerValue.SourceTimeStamp.ToLocalTime();
                                                    jsecond += 1;
                                                    break;
                                                }
                                        }
                                    }
                                    // Writes an empty string at offset StoreNonValues inside the
                                    // item's block once the row's tokens are written.
                                    oValues[ofirst, iSecondLoop + StoreNonValues] = "";
                                    ofirst += 1;
                                    if (MaxValues != 0) if (ofirst == MaxValues) break;
                                }
                            }
                            iSecondLoop = iSecondLoop + StoreNonValues + 1;
                        }
                    }
                    else
                    {
                        // This layout aligns items by position rather than by timestamp: row k
                        // holds each item's k-th interval result, which assumes every item returns
                        // the same intervals.
                        int iAmtValues = _UAItems.Count();
                        bool bSomethingFishy = true;
                        if (bSomethingFishy) iAmtValues += 1;

                        int iSizeItems = iMaxValuesLength;
                        oValues = new object[iSizeItems, iAmtValues];
                        int ifirst = 0;
                        int isecond = 0;


                        // Here ifirst is the column index and isecond the row index; a leading
                        // time column makes the items start at column 1.
                        if (bIncludeTimeStamps)
                        {
                            if (bIncludeStatusCode)
                            {
                                ifirst += 1;
                            }
                        }

                        foreach (EItem _UAItemTest in _UAItems)
                        {
                            HistoricalValues oHisValue = default(HistoricalValues);
                            bool bValueTempTestMatch = false;
                            // Results are matched to items by reference equality; an item with no
                            // matching result gets iMaxValuesLength empty containers and thus a
                            // column of empty text.
                            foreach (HistoricalValues oHisValueInn in oHistoricalValues)
                            {
                                if (_UAItemTest == oHisValueInn.Item)
                                {
                                    oHisValue = oHisValueInn;
                                    bValueTempTestMatch = true;
                                }
                            }
                            if (bValueTempTestMatch == false)
                            {
                                oHisValue.Updates = new List<ItemContainer>();
                                for (int oIntTemp = 0; oIntTemp < iMaxValuesLength; oIntTemp++)
                                {
                                    oHisValue.Updates.Add(new ItemContainer(_UAItemTest, null, 0u, default(DateTime)));
                                }
                            }

                            isecond = 0;
                            List<ItemContainer> oItemContainers = oHisValue.Updates;
                            if (bSwitched)
                            {
                                oItemContainers.Reverse();

                            }
                            foreach (ItemContainer oItem in oItemContainers)
                            {
                                if (oItem.Value == null)
                                {
                                    oValues[isecond, ifirst] = sEmptyValueDisplay;
                                }
                                else
                                {
                                    oValues[isecond, ifirst] = GetValue(oItem.Value, bArrayFormat, iArrayIndex, oItem.Item.Properties.DataType, sEmptyValueDisplay);
                                }
                                isecond += 1;
                            }
                            ifirst += 1;


                        }

                        // Timestamps are taken from the first result only and fill column 0 or the
                        // column after the items; Reverse above already ran in place on that list,
                        // so the times follow the value order.
                        if (bIncludeTimeStamps)
                        {
                            foreach (HistoricalValues oHisValue in oHistoricalValues)
                            {
                                ifirst = 0;
                                List<ItemContainer> oItemContainers = oHisValue.Updates;
                                foreach (ItemContainer oItem in oItemContainers)
                                {
                                    if (bIncludeStatusCode)
                                    {
                                        if (TimeFormat)
                                        {
                                            if (Interval > 999)
                                            {
                                                oValues[ifirst, 0] = oItem.SourceTimeStamp.ToLocalTime().ToShortDateString() + " " + oItem.SourceTimeStamp.ToLocalTime().ToLongTimeString();
                                            }
                                            else
                                            {
                                                string sFormate = "yyyy-MM-dd HH:mm:ss.fff";

                                                oValues[ifirst, 0] = oItem.SourceTimeStamp.ToLocalTime().ToString(sFormate);
                                            }
                                        }
                                        else
                                            oValues[ifirst, 0] = oItem.SourceTimeStamp.ToLocalTime();
                                    }
                                    else
                                    {
                                        if (TimeFormat)
                                        {
                                            if (Interval > 999)
                                            {
                                                // The trailing time column has index equal to the
                                                // item count, which is the extra column added above.
                                                oValues[ifirst, _UAItems.Count] = oItem.SourceTimeStamp.ToLocalTime().ToShortDateString() + " " + oItem.SourceTimeStamp.ToLocalTime().ToLongTimeString();
                                            }
                                            else
                                            {
                                                string sFormate = "yyyy-MM-dd HH:mm:ss.fff";

                                                oValues[ifirst, _UAItems.Count] = oItem.SourceTimeStamp.ToLocalTime().ToString(sFormate);
                                            }
                                        }
                                        else
                                            oValues[ifirst, _UAItems.Count] = oItem.SourceTimeStamp.ToLocalTime();
                                    }

                                    ifirst += 1;
                                }
                                break;
                            }
                        }
                    }

                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {

            }

            if (!IsOPCExpertActivated())
            {
                if (oValues.GetLength(0) > 100)
                {
                    oValues = ResizeArray(oValues, 100, oValues.GetLength(1));
                }
            }
            return oValues;
        }

        /// <summary>
        /// Turns one history value into a cell. Null gives the empty text and a float takes its own
        /// branch, which skips array handling. In array(n) mode the value's text is split on
        /// sSeparator, each part is parsed as the item's data type (chosen by the lower-cased
        /// Type.Name), and part n is returned; an index past the end gives an empty string, a part
        /// that fails to parse returns the whole string array, and types not listed return the
        /// value unchanged.
        /// </summary>
        private static object GetValue(object oValue, bool bArrayFormat, int iArrayIndex, System.Type _type, string _sEmptyValueDisplay)
        {
            object oValueReturn = oValue;
            if (oValue == null)
                return _sEmptyValueDisplay;
            else
            {
                if (oValue.GetType() == typeof(float))
                {
                    try
                    {
                        oValue = double.Parse(oValue.ToString());
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    if (bArrayFormat)
                    {
                        switch (_type.Name.ToLower())
                        {
                            case "datetime":
                                // DateTime parts are parsed with DateTime.Parse in the current
                                // culture.
                                string[] result = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);
                                try
                                {
                                    var dates = Array.ConvertAll(result, DateTime.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (dates.Length > iArrayIndex)
                                            oValueReturn = dates[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = dates;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = result;
                                }
                                break;
                            case "byte":
                                string[] byteresult = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    var byteArr = Array.ConvertAll(byteresult, byte.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (byteArr.Length > iArrayIndex)
                                            oValueReturn = byteArr[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = byteArr;
                                }
                                catch
                                {
                                    oValueReturn = byteresult;
                                }
                                break;
                            case "sbyte":
                                string[] sbyteresult = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    var sbyteArr = Array.ConvertAll(sbyteresult, sbyte.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (sbyteArr.Length > iArrayIndex)
                                            oValueReturn = sbyteArr[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = sbyteArr;
                                }
                                catch
                                {
                                    oValueReturn = sbyteresult;
                                }
                                break;
                            case "int32":
                                // With separator "," and array(2), the text "4,5,6" on an Int32
                                // item gives int 5.
                                string[] result2 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    var intArr = Array.ConvertAll(result2, int.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (intArr.Length > iArrayIndex)
                                            oValueReturn = intArr[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = intArr;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = result2;
                                }
                                break;
                            case "uint32":
                                string[] uintresult = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    var uintArr = Array.ConvertAll(uintresult, uint.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (uintArr.Length > iArrayIndex)
                                            oValueReturn = uintArr[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = uintArr;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = uintresult;
                                }
                                break;
                            case "int16":
                                string[] result3 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    var intArr16 = Array.ConvertAll(result3, short.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (intArr16.Length > iArrayIndex)
                                            oValueReturn = intArr16[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = intArr16;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = result3;
                                }
                                break;
                            case "uint16":
                                string[] result3u = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    var uintArr16 = Array.ConvertAll(result3u, ushort.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (uintArr16.Length > iArrayIndex)
                                            oValueReturn = uintArr16[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = uintArr16;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = result3u;
                                }
                                break;
                            case "int64":
                                string[] result4 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    var intArr64 = Array.ConvertAll(result4, Int64.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (intArr64.Length > iArrayIndex)
                                            oValueReturn = intArr64[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = intArr64;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = result4;
                                }
                                break;
                            case "uint64":
                                string[] result4u = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    var uintArr64 = Array.ConvertAll(result4u, UInt64.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (uintArr64.Length > iArrayIndex)
                                            oValueReturn = uintArr64[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = uintArr64;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = result4u;
                                }
                                break;
                            case "single":
                                string[] results = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    var singleArr = Array.ConvertAll(results, float.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (singleArr.Length > iArrayIndex)
                                            oValueReturn = singleArr[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = singleArr;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = results;
                                }

                                break;
                            case "double":
                                string[] results2 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    var doubleArr = Array.ConvertAll(results2, double.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (doubleArr.Length > iArrayIndex)
                                            oValueReturn = doubleArr[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = doubleArr;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = results2;
                                }

                                break;
                            case "char":
                                string[] results3 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);


                                try
                                {
                                    var charArr = Array.ConvertAll(results3, char.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (charArr.Length > iArrayIndex)
                                            oValueReturn = charArr[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = charArr;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = results3;
                                }
                                break;
                            case "boolean":
                                string[] results4 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);


                                try
                                {
                                    var boolArr = Array.ConvertAll(results4, bool.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (boolArr.Length > iArrayIndex)
                                            oValueReturn = boolArr[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = boolArr;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = results4;
                                }
                                break;

                            case "bool":
                                string[] results5 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);


                                try
                                {
                                    var boolArr = Array.ConvertAll(results5, bool.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (boolArr.Length > iArrayIndex)
                                            oValueReturn = boolArr[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = boolArr;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = results5;
                                }
                                break;
                            case "eventnotification":
                                oValue = oValue.ToString();

                                break;
                            // String items return the n-th part as text, with no parsing.
                            case "string":
                                string[] results6 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);

                                try
                                {
                                    if (bArrayFormat)
                                    {
                                        if (results6.Length > iArrayIndex)
                                            oValueReturn = results6[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = results6;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = results6;
                                }
                                break;
                            case "decimal":
                                string[] results7 = oValue.ToString().Split(new string[] { sSeparator }, StringSplitOptions.None);


                                try
                                {
                                    var decVal = Array.ConvertAll(results7, decimal.Parse);
                                    if (bArrayFormat)
                                    {
                                        if (decVal.Length > iArrayIndex)
                                            oValueReturn = decVal[iArrayIndex];
                                        else
                                            oValueReturn = "";
                                    }
                                    else
                                        oValueReturn = decVal;
                                }
                                catch (Exception)
                                {
                                    oValueReturn = results7;
                                }
                                break;
                        }
                    }
                }


                return oValueReturn;
            }
        }

        /// <summary>
        /// Converts a column name to its number counted from 1 in bijective base 26: each letter
        /// multiplies the running sum by 26 and adds A=1 through Z=26, so "AB" is 1 x 26 + 2 = 28
        /// and "ZZ" is 702. Lower case is upper-cased first, null or empty throws
        /// ArgumentNullException, and other characters are not checked. Sums past the int range
        /// wrap, which some seven-letter names reach.
        /// </summary>
        private static int ExcelColumnNameToNumber(string columnName)
        {
            if (string.IsNullOrEmpty(columnName)) throw new ArgumentNullException("columnName");

            columnName = columnName.ToUpperInvariant();

            int sum = 0;

            for (int i = 0; i < columnName.Length; i++)
            {
                sum *= 26;
                sum += (columnName[i] - 'A' + 1);
            }

            return sum;
        }

        /// <summary>
        /// Looks up a ProgID in the server list stored as an embedded resource and returns the GUID
        /// of the first exact, case-sensitive match, or an empty string.
        /// </summary>
        private string GetGUIDfromProgID(string sProgID)
        {
            string sReturn = "";
            var _Resources = ExpertUDFXLL.Properties.Resources.OPC_Server_GUIDs;
            var _Servers = Utilities.LoadKnownOPCServers(_Resources, null, false);
            foreach (var item in _Servers)
            {
                if (item.ProgID == sProgID)
                {
                    sReturn = item.GUID;
                    break;
                }
            }
            return sReturn;
        }

        #endregion "OPCExpert Specific Functions Historical"

        #region "ServerType, InstallType, ServerInfo Requirements"

        /// <summary>
        ///     How OPC Expert is currently connecting to this remote server.
        /// </summary>
        public enum ServerConnectionType
        {
            /// <summary>
            ///     This server type is preinstalled on the HOST.
            /// </summary>
            PreInstalled,

            /// <summary>
            ///     This server type is tunneled through a REMOTE OPC Expert Xi instance.
            /// </summary>
            [Obsolete("Installing servers via RemoteServer is not supported moving forward")]
            RemoteHost,

            /// <summary>
            ///     Server is directly Mimicked on this HOST.
            /// </summary>
            MimicDirect,

            /// <summary>
            ///     Server is directly Mimicked on this HOST by planting all nodes on a remote Xi instance.
            /// </summary>
            [Obsolete("Xi servers are not supported moving forward")]
            MimicDirectXiServer,

            /// <summary>
            ///     Server is directly Mimicked on this HOST by planting all nodes on a remote UA Server.
            /// </summary>
            MimicDirectUAServer,

            /// <summary>
            ///     Server is tunneled through this HOST.
            /// </summary>
            Tunneled,

            /// <summary>
            ///     Server is directly Mimicked on this HOST by a file (CSV).
            /// </summary>
            [Obsolete("MimicDirectFile is not currently supported (CSV Playback)")]
            MimicDirectFile
        }

        /// <summary>
        /// Bit flags: DA is DA1 | DA2 | DA3 = 7, and _ALL = 639, which covers every flag except
        /// Redundant and CSV; one server can combine several bits.
        /// </summary>
        public enum ServerType
        {
            DA = DA1 | DA2 | DA3,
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
            _ALL = DA | AE | HDA | UA | Xi | SQL
        }

        /// <summary>
        /// One row of the known-server list as parsed by LoadKnownOPCServers; Type collects flags
        /// from the support columns, and InstallType is not set by that parser.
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
            ///     Returns TRUE if this server info has a ProgID set.
            /// </summary>
            public bool Set => !string.IsNullOrEmpty(ProgID);
        }

        #endregion "ServerType, InstallType, ServerInfo Requirements"

        /// <summary>
        /// Parses CSV text into ServerInfo rows. Lines are split on CR and LF with empty ones
        /// dropped, so CRLF endings leave no blank lines. Each line, the header included, is split
        /// by CSVLineSplitter and needs at least 12 fields because the header is parsed before it
        /// is skipped. Results are sorted by Description.
        /// </summary>
        public List<ServerInfo> LoadKnownOPCServers(string sFile)
        {
            var _returnServers = new List<ServerInfo>();
            bool bFirstLine = true;
            foreach (string line in sFile.Split(new[] { '\r', '\n' }
                                        ).Where(T => T != ""))
            {
                List<string> values = CSVLineSplitter(line);

                var serverInfo = new ServerInfo();
                serverInfo.Vendor = values[0];
                serverInfo.Description = values[1].Replace("\"", string.Empty);
                serverInfo.ProgID = values[2];
                serverInfo.GUID = values[3];
                serverInfo.Support = values[4].Replace("\"", string.Empty);
                // Columns 5 to 11 hold "1" for DA1, DA2, DA3, AE, HDA, UA and Xi; "1,1,0,0,0,1,0"
                // gives DA1 | DA2 | UA = 35.
                serverInfo.Type = values[5] == "1" ? serverInfo.Type | ServerType.DA1 : serverInfo.Type;
                serverInfo.Type = values[6] == "1" ? serverInfo.Type | ServerType.DA2 : serverInfo.Type;
                serverInfo.Type = values[7] == "1" ? serverInfo.Type | ServerType.DA3 : serverInfo.Type;
                serverInfo.Type = values[8] == "1" ? serverInfo.Type | ServerType.AE : serverInfo.Type;
                serverInfo.Type = values[9] == "1" ? serverInfo.Type | ServerType.HDA : serverInfo.Type;
                serverInfo.Type = values[10] == "1" ? serverInfo.Type | ServerType.UA : serverInfo.Type;
                serverInfo.Type = values[11] == "1" ? serverInfo.Type | ServerType.Xi : serverInfo.Type;



                if (!bFirstLine)
                    _returnServers.Add(serverInfo);
                else
                    bFirstLine = false;
            }

            _returnServers = _returnServers.OrderBy(o => o.Description).ToList();

            return _returnServers;
        }

        /// <summary>
        /// Splits on commas outside double quotes and keeps the quotes in the pieces, so a,"b,c",d
        /// gives three pieces: a, "b,c" and d. The final piece is always added, so a trailing comma
        /// gives an empty last field, and an unclosed quote runs past the end and throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static List<String> CSVLineSplitter(string line)
        {
            var pieces = new List<String>();
            var start = 0;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == ',')
                {
                    pieces.Add(line.Substring(start, i - start));
                    start = i + 1;
                }
                if (line[i] == '"')
                {
                    i++;
                    while (!(line[i] == '"')) { i++; }
                }
            }
            pieces.Add(line.Substring(start, line.Length - start));
            return pieces;
        }

        /// <summary>
        /// Runs licensing initialisation again on every call and reports
        /// LicenseManagerStatic.Licensed; any exception counts as unlicensed, such as reading
        /// critical settings that GetOptions never loaded while the registry holds no key.
        /// </summary>
        private static bool IsOPCExpertActivated()
        {
            bool bReturn = false;
            try
            {
                LoadAndInitializeLicensing();

                if (LicenseManagerStatic.Licensed)
                    bReturn = true;
                else
                    bReturn = false;
            }
            catch (Exception)
            {
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Starts from the licence pack in the registry and, when it has no key, fills key,
        /// company, email, phone and name from the non-empty critical settings, so registry values
        /// take priority. The filled pack is passed to Initialize with the one-hour demo timeout
        /// and this assembly's version.
        /// </summary>
        private static void LoadAndInitializeLicensing()
        {
            var informationPack = LicenseManagerStatic.LoadLicensingFromRegistry();

            if (String.IsNullOrEmpty(informationPack.LicenseKey))
            {
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.LicenceKey))
                    informationPack.LicenseKey = CriticalSettingsConfigFile.LicenceKey;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Company))
                    informationPack.Company = CriticalSettingsConfigFile.Company;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Email))
                    informationPack.Email = CriticalSettingsConfigFile.Email;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Phone))
                    informationPack.Phone = CriticalSettingsConfigFile.Phone;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Name))
                    informationPack.Name = CriticalSettingsConfigFile.Name;
            }

            var informationPack2 = LicenseManagerStatic.LoadLicensingFromRegistry();

            if (String.IsNullOrEmpty(informationPack2.LicenseKey))
            {
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.LicenceKey))
                    informationPack2.LicenseKey = CriticalSettingsConfigFile.LicenceKey;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Company))
                    informationPack2.Company = CriticalSettingsConfigFile.Company;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Email))
                    informationPack2.Email = CriticalSettingsConfigFile.Email;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Phone))
                    informationPack2.Phone = CriticalSettingsConfigFile.Phone;
                if (!String.IsNullOrEmpty(CriticalSettingsConfigFile.Name))
                    informationPack2.Name = CriticalSettingsConfigFile.Name;
            }

            // The DemoExpired handler has an empty body, so expiry triggers no action in this
            // class.
            LicenseManagerStatic.DemoExpired += DemoTimer_Expired;
            LicenseManagerStatic.Initialize(m_iDemoTimeOut, informationPack2, Assembly.GetExecutingAssembly().GetName().Version);
        }

        private static void DemoTimer_Expired(object sender, EventArgs e)
        {
        }

        private static void LicenseKey_Changed(object sender, LicenseManager.InformationPack information)
        {
        }

        /// <summary>
        /// Builds a registry path of the form CLSID\{GUID}\&lt;subkey&gt; with the type's GUID
        /// upper-cased; the doubled braces in the format string produce the literal braces.
        /// </summary>
        private static string GetClsIdSubKeyName(System.Type type, string subKeyName)
        {
            return string.Format("CLSID\\{{{0}}}\\{1}", type.GUID.ToString().ToUpper(), subKeyName);
        }
    }
}
