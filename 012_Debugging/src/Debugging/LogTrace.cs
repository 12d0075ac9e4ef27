using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Eventing.Reader;
using NLog;
using NLog.Targets;
using DebuggingTools;

namespace Debugging
{
    /// <summary>
    /// The LogTrace uses NLog and System.Diagnostics to create logs to be used for debugging complicated programs.
    /// To change the sLevel of the logs at runtime, LogTrace.ChangeLoggingLevel can be used.
    /// </summary>
    public static class LogTrace
    {
        #region Variable Declarations and Initializations

        /// <summary>
        /// Declared and created but never read or filled anywhere in this class.
        /// </summary>
        private static Dictionary<string, TraceSource> Sources = new Dictionary<string, TraceSource>();

        /// <summary>
        /// Traces sent to mySource reach a debug window only after AddWindow, and reach a file only
        /// after InitializeOLD has attached mainlistener.
        /// </summary>
        private static TraceSource mySource = new TraceSource(" ", SourceLevels.All);
        private static TraceSource myCSVSource = new TraceSource(" ", SourceLevels.All);

        private static TextWriterTraceListener mainlistener;
        private static TextWriterTraceListener CSVListener;

        private static string MainFilePath;
        private static string CSVFilePath;
        /// <summary>
        /// The setter is empty, so an assignment from inside the class is silently dropped;
        /// MainFilePath is changed only through the backing field.
        /// </summary>
        public static string sMainFilePath { get => MainFilePath; private set { } }



        /// <summary>
        /// Get the current directory where the LogTrace program resides.
        /// DebuggingTools is a nuget library imported in multiple apps.
        /// This method allows us to extract the file path of the 'Use' app.
        /// </summary>
        public static string ExpertDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                // Drops the "/Expert Resources" subfolder so logs sit next to the host
                // application's executable and not next to this library.
                path = path.Replace("/Expert Resources", "");
                // GetDirectoryName returns null only for a root path, and then the path itself is
                // used.
                if (Path.GetDirectoryName(path) == null)
                    return path;
                else
                    return Path.GetDirectoryName(path);
            }
        }
        public static string FolderName { get; private set; }

        /// <summary>
        /// Only stored and returned by SetFileSize; the NLog target always rolls over at its own
        /// fixed 5,000,000-byte ArchiveAboveSize, whatever this value is.
        /// </summary>
        public static uint FileSizeLimit { get; private set; } = 100;
        public static FilterChoices LoggingLevel { get; set; }

        private static NLog.Logger nlogger;
        private static bool initialized = false;

        /// <summary>
        /// Initialized means that logtrace is ready to log.
        /// </summary>
        public static bool Initialized
        {
            get => initialized;
            set => initialized = value;
        }
        #endregion

        /// <summary>
        /// Adds a Window object to the global logging instance (for developers writing their own applications that use a log window);.
        /// </summary>
        /// <param name="debugwindow"></param>
        public static void AddWindow(DebugWindow debugwindow)
        {
            mySource.Listeners.Add(new WindowListener(debugwindow));
        }

        /// <summary>
        /// Removes the given window object from the global logging instance.
        /// </summary>
        /// <param name="listview"></param>
        public static void RemoveWindow(DebugWindow listview)
        {
            // Removes by listener name and not by instance, so the debugwindow argument is
            // ignored. With more than one window attached, a different window may be removed,
            // depending on which one the collection finds first by name.
            mySource.Listeners.Remove(WindowListener.Name);
        }

        /// <summary>
        /// Monitors the directory size to make sure that it is less than 50 MB. If the size exceeds, we must delete files.
        /// Check the given directory size to see if it falls below 50 MB.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        private static bool CheckLogFileDirSize(DirectoryInfo dir)
        {
            try
            {
                FileInfo[] fil = dir.GetFiles("*.txt");
                long byteCount = 0;
                foreach (var fi in fil)
                    byteCount += fi.Length;

                string currentSize = ToSize(byteCount, SizeUnits.MB);
                // The size goes through a "0.00" string and back. double.Parse uses the current
                // culture, so this round trip depends on the culture using the same decimal
                // separator as ToString. If the parse throws, the catch reports that the limit is
                // not exceeded.
                var limitExceeded = double.Parse(currentSize);

                // The limit is strict: a folder at exactly 50.00 MB is not trimmed.
                if (limitExceeded > 50)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                // Runs on the monitor thread on every failing pass, which is at most once every 10
                // seconds.
                LogTrace.WriteError("230726 failed to manage log directory size. Exception: " + ex.Message);
                return false;
            }
        }

        private enum SizeUnits
        {
            Byte, KB, MB, GB, TB, PB, EB, ZB, YB
        }
        /// <summary>        
        /// Convert a file size's units from what is given to what is wanted, for example converting bytes to MB.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        private static string ToSize(long value, SizeUnits unit)
        {
            // Divides by 1024 raised to the enum ordinal, so the order of SizeUnits must stay
            // Byte, KB, MB, and so on. For example, 52,428,800 bytes in MB is 52428800 / 1024² =
            // "50.00".
            return (value / (double)Math.Pow(1024, (long)unit)).ToString("0.00");
        }

        #region Deleting files
        /// <summary>
        /// Given the filename, monitor all of the files in that filename and delete the oldest ones, saving at most 3 files for each LogFile.
        /// It should keep the log files size to be at most 50 MB.
        /// </summary>
        /// <param name="OriginalFileName"></param>
        private static void MonitorFiles(string OriginalFileName)
        {
            // Despite the name, this holds the directory of the log file. justFilename is the log
            // name without ".txt".
            string FileName = Path.GetDirectoryName(OriginalFileName);
            string justFilename = Path.GetFileNameWithoutExtension(OriginalFileName);
            // Runs for the whole life of the process. The thread is a background thread, so it
            // does not keep the app alive.
            while (true)
            {
                DirectoryInfo d = new DirectoryInfo(FileName);
                try
                {
                    // The pattern also matches other runs whose indicator starts with the same
                    // prefix, but the timestamp and GUID make those names differ.
                    FileInfo[] files = d.GetFiles(justFilename + "*.txt"); // Getting all files with file name included in it   
                    int mostrecentday = 0;
                    foreach (FileInfo file in files)
                    {
                        // NLog archives are expected to be named like "name.N.txt". Index 1 is the
                        // part after the first dot, so a dot inside the indicator or the timestamp
                        // moves that index. A name with no dot at all would throw
                        // IndexOutOfRangeException, and only PathTooLongException is caught here.
                        string[] justTheNumber = file.Name.Split('.');
                        int num = 0;
                        // Names with no numeric part after the first dot are ignored, so
                        // mostrecentday stays 0 when there are no archives.
                        if (int.TryParse(justTheNumber[1], out num))
                        {
                            if (num > mostrecentday)
                                mostrecentday = num;
                        }



                    }

                    foreach (FileInfo file in files)
                    {
                        // Keeps three files: the live file, archive 0, and the highest-numbered
                        // archive. Every other match is deleted on each pass.
                        if (file.Name != justFilename + ".txt" && file.Name != (justFilename + ".0.txt") && file.Name != (justFilename + "." + mostrecentday.ToString() + ".txt"))
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch (IOException)
                            {
                                // The file is in use; it is tried again on the next pass.
                            }
                        }
                        else
                        {
                            // Do nothing as it is the filename without any date so we shouldn't delete it.
                        }
                    }

                    // The file list is taken again across all *.txt files in the folder, so the
                    // size trim below can delete logs from other runs and the CSV-style .txt files
                    // too.
                    files = d.GetFiles("*.txt");
                    // Now resume the monitoring of the directory's size until it is less than 50 MB.
                    if (CheckLogFileDirSize(d))
                    {
                        List<string> listoffilesSorted = new List<string>();
                        foreach (var fi in files)
                            listoffilesSorted.Add(fi.Name);
                        // Ordinal string sort. Names that begin with the indicator and a
                        // yyyy-MM-dd--HH-mm-ss timestamp sort oldest first, so the oldest run is
                        // deleted first.
                        listoffilesSorted.Sort();
                        bool fileSizeValid = false;
                        // Deletes one file per iteration until the folder is at or under 50 MB
                        // or every listed file has been tried. This can remove the active log
                        // itself.
                        do
                        {
                            string tobedeleted = d.FullName + "\\" + listoffilesSorted[0];
                            string deleteWithoutPath = listoffilesSorted[0];
                            try
                            {
                                System.IO.File.Delete(tobedeleted);
                            }
                            catch (IOException)
                            {
                                // The file is in use; skip it and move on to the next one.
                            }
                            bool filerems = listoffilesSorted.Remove(deleteWithoutPath);
                            fileSizeValid = CheckLogFileDirSize(d);
                        } while (fileSizeValid && listoffilesSorted.Count > 0);
                    }



                }
                catch (PathTooLongException ex)
                {
                    LogTrace.WriteError("Path too long exception occurred when trying to monitor files: " + justFilename);
                    LogTrace.WriteError("Files will not be cleaned up. " + ex.ToString());
                }
                // A 10-second pause between cleanup passes.
                Thread.Sleep(10000);
            }
        }
        #endregion

        #region Initialization Methods

        /// <summary>
        /// Takes the name of the folder or the entire Pathname to the folder to store log files in.
        /// If Pathname is deeper than two steps down from the root, it must be an absolute path.
        /// </summary>
        /// <param name="folderorpathname"></param>
        /// <param name="fileindicator"></param>
        public static void Initialize(string folderorpathname, string fileindicator)
        {
            String folderPath = "";

            if (Path.IsPathRooted(folderorpathname))
            {
                FolderName = Path.GetDirectoryName(folderorpathname);
                folderPath = folderorpathname;
            }
            else
            {
                FolderName = folderorpathname;
                string otherpath = ExpertDirectory + "\\";
                // A relative folder is resolved against ExpertDirectory, which is the host app's
                // folder.
                folderPath = Path.Combine(otherpath, FolderName); // Behind the scenes, the debugging tools are stored in a subfolder of the .exe folder.
            }
            Directory.CreateDirectory(folderPath);

            MainFilePath = "";
            while(true)
            {
                // Name format: "<indicator> yyyy-MM-dd--HH-mm-ss-fff" followed by the first 8 GUID
                // characters and ".txt". For example, "App 2024-01-05--09-03-07-042a1b2c3d4.txt".
                // The GUID keeps two starts in the same millisecond apart.
                MainFilePath = folderPath + "\\" + fileindicator +
               " " + DateTime.Now.Year.ToString("D4") +
               "-" + DateTime.Now.Month.ToString("D2") +
               "-" + DateTime.Now.Day.ToString("D2") +
               "--" + DateTime.Now.Hour.ToString("D2") +
               "-" + DateTime.Now.Minute.ToString("D2") +
               "-" + DateTime.Now.Second.ToString("D2") +
               "-" + DateTime.Now.Millisecond.ToString("D3") + Guid.NewGuid().ToString().Substring(0, 8) +
            ".txt";
                try
                {
                    // Used only to detect a path that is too long. Each failure shortens the
                    // indicator by one character and rebuilds the name with a fresh time and GUID.
                    // If the folder path alone is too long, the indicator runs out and Remove
                    // throws.
                    Path.GetFullPath(MainFilePath);
                }
                catch(PathTooLongException)
                {
                    fileindicator = fileindicator.Remove(fileindicator.Length - 1, 1);
                    continue;
                }
                break;
            }
            

            // set up a listener for the NLog library to add debug info to it.
            NLog.Config.LoggingConfiguration config = new NLog.Config.LoggingConfiguration();
            var logfile = new FileTarget(MainFilePath) { FileName = MainFilePath };
            // NLog rolls the file over at about 5 MB. MonitorFiles relies on the numbered archive
            // names this produces.
            logfile.ArchiveAboveSize = 5000000;
            logfile.Layout = "${longdate}|${level:uppercase=true}|${message}";
            // Keeps the handle open for speed. Because EnableFileDelete is false, NLog does not
            // follow the file if it is deleted or renamed externally.
            logfile.KeepFileOpen = true;
            logfile.EnableFileDelete = false;
            config.AddTarget(logfile);

            // The rule and the logger share the name MainFilePath, so only the logger from
            // GetLogger(MainFilePath) writes to this file. The final flag stops later rules from
            // also receiving these events.
            config.AddRuleForAllLevels(logfile, MainFilePath, true);

            // add all targets and rules
            NLog.LogManager.Configuration = config;
            nlogger = LogManager.GetLogger(MainFilePath);

            // Set before the monitor thread starts, so the thread can log through WriteError right
            // away.
            initialized = true;
            // Each Initialize call resets the level to Debug, overriding any earlier
            // ChangeLoggingLevel.
            LoggingLevel = FilterChoices.Debug;

            // Start a background thread that deletes old log files.
            Thread monitorThread = new Thread(() => MonitorFiles(MainFilePath));
            monitorThread.IsBackground = true;
            monitorThread.Start();

        }

        public static void InitializeOLD(string folderorpathname, string fileindicator)
        {
            String folderPath = "";

            if (Path.IsPathRooted(folderorpathname))
            {
                FolderName = Path.GetDirectoryName(folderorpathname);
                folderPath = folderorpathname;
            }
            else
            {
                FolderName = folderorpathname;
                string otherpath = ExpertDirectory + "\\";
                folderPath = Path.Combine(otherpath, FolderName); // Behind the scenes, the debugging tools are stored in a subfolder of the .exe folder.
            }

            var rand = new Random();
            bool runAgain = false;
            do
            {
                try
                {
                    Directory.CreateDirectory(folderPath);

                    MainFilePath = "";
                    while (true)
                    {
                        MainFilePath = folderPath + "\\" + fileindicator +
                       " " + DateTime.Now.Year.ToString("D4") +
                       "-" + DateTime.Now.Month.ToString("D2") +
                       "-" + DateTime.Now.Day.ToString("D2") +
                       "--" + DateTime.Now.Hour.ToString("D2") +
                       "-" + DateTime.Now.Minute.ToString("D2") +
                       "-" + DateTime.Now.Second.ToString("D2") +
                       "-" + DateTime.Now.Millisecond.ToString("D3") + Guid.NewGuid().ToString().Substring(0, 8) +
                    ".txt";
                        try
                        {
                            Path.GetFullPath(MainFilePath);
                            break;
                        }
                        catch (PathTooLongException)
                        {
                            fileindicator = fileindicator.Remove(fileindicator.Length - 1, 1); 
                        }
                    }
                    // Target main file path to intended files. 

                    mainlistener = new TextWriterTraceListener(MainFilePath, "MainListener");
                    mySource.Switch = new SourceSwitch("MainSwitch");
                    // Removes the DefaultTraceListener so trace output goes only to the file and
                    // any window listeners.
                    mySource.Listeners.Remove("Default");
                    mySource.Listeners.Add(mainlistener);
                    // Information level, so the TraceInformation calls in the Write methods pass
                    // through this switch.
                    mySource.Switch.Level = SourceLevels.Information;
                    mainlistener.Writer = new StreamWriter(MainFilePath, false);
                    (mainlistener.Writer as StreamWriter).AutoFlush = true;
                    runAgain = false;
                    LoggingLevel = FilterChoices.Debug;

                }
                catch (Exception ex)
                {
                    if (ex is PathTooLongException)
                        throw ex;
                    // Runs before initialized is set, so WriteError returns at once and this
                    // message is lost.
                    WriteError("There was a problem in Initialize() in LogTrace.cs, exception: " + ex.Message);
                    runAgain = true;
                    // Waits a random 0 to 10 seconds before retrying. The loop has no retry limit.
                    Thread.Sleep((int)(rand.NextDouble() * 10000));
                }

            } while (runAgain);
            initialized = true;

        }

        public static void InitializeCSV()
        {
            try
            {
                string otherpath = ExpertDirectory;
                string folderPath = Path.Combine(otherpath, "Expert CSV Files"); // Behind the scenes, the debugging tools are stored in a subfolder of the .exe folder.

                Directory.CreateDirectory(folderPath);
                // Same timestamp scheme as the main log but without the GUID, so two calls in the
                // same millisecond target the same file.
                CSVFilePath = folderPath + "\\ExpertCSVOutput " +
                    DateTime.Now.Year.ToString("D4") +
                    "-" + DateTime.Now.Month.ToString("D2") +
                    "-" + DateTime.Now.Day.ToString("D2") +
                    "--" + DateTime.Now.Hour.ToString("D2") +
                    "-" + DateTime.Now.Minute.ToString("D2") +
                    "-" + DateTime.Now.Second.ToString("D2") +
                             "-" + DateTime.Now.Millisecond.ToString("D3") +
                             ".txt";


                CSVListener = new TextWriterTraceListener(CSVFilePath, "CSVListener");
                myCSVSource.Switch = new SourceSwitch("CSVSwitch");
                myCSVSource.Listeners.Remove("Default");
                myCSVSource.Listeners.Add(CSVListener);
                myCSVSource.Switch.Level = SourceLevels.All;
                // append false: any existing file of the same name is truncated.
                CSVListener.Writer = new StreamWriter(CSVFilePath, false);
                (CSVListener.Writer as StreamWriter).AutoFlush = true;
            }
            catch(Exception ex)
            {
                WriteError("There was a problem in InitializeCSV() in LogTrace.cs, exception: " + ex.Message);
            }

        }

        public static void ReInitialize()
        {
            // Adds the same instance again. TraceListenerCollection allows duplicates, so calling
            // this twice without UnInitialize writes every message twice.
            mySource.Listeners.Add(mainlistener);
        }

        public static void UnInitialize()
        {
            mySource.Listeners.Remove(mainlistener);
        }



        public static void SetHeaderCSV()
        {
            // Goes to the global Trace listeners, not to the CSV source, and is written with
            // commas. The CSV source gets a colon-separated copy.
            Trace.WriteLine("Time,Description,Milliseconds Waited,Comment");
            myCSVSource.TraceEvent(TraceEventType.Information, 2, "Time:Description:Milliseconds Waited:Comment");
        }

        public static string GetDateAndTime()
        {
            string result = "";
            DateTime dateTime = DateTime.Now;
            dateTime = dateTime.ToLocalTime();
            result = dateTime.ToShortDateString();
            // Takes DateTime.Now a second time, so across a midnight boundary the date and time
            // parts can come from different days.
            result += "\t" + (dateTime = DateTime.Now.ToLocalTime()).ToLongTimeString();
            return result;
        }

        public static void ChangeLoggingLevel(FilterChoices sLevel) { LoggingLevel = sLevel; }

        /// <summary>
        /// Set the max file size for the log file.
        /// </summary>
        /// <param name="filesize"></param>
        public static void SetFileSize(uint filesize)
        {
            // Always false for uint, so this never throws. Zero is accepted.
            if (filesize < 0)
                throw new ArgumentOutOfRangeException(nameof(filesize));
            FileSizeLimit = filesize;
        }
        #endregion

        /// <summary>
        /// Works backwards to find the stack of all callers, returning in a single string, separated by a default of '->'
        /// </summary>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string GetStackPath(string separator = "->")
        {
            List<string> stackmethods = new List<string>();
            StackTrace st = new StackTrace();
            StackFrame[] sf = st.GetFrames();
            // Starts at 1 to skip this method's own frame. Inserting at 0 reverses the order, so
            // the outermost caller comes first. For example, "Main->Run->DoWork".
            for (int i = 1; i < sf.Count(); i++)
            {
                var stackFrame = sf[i];
                stackmethods.Insert(0, stackFrame.GetMethod().Name);
            }
            return string.Join(separator, stackmethods);
        }

        public static string GetCurrentMethod(int frame = 1)
        {
            // The default frame of 1 names the direct caller of GetCurrentMethod. Inlining by the
            // JIT can shift frames.
            return new StackTrace().GetFrame(frame).GetMethod().Name;
        }

        /// <summary>
        /// Write comma seperated values for easier exporting.
        /// </summary>
        /// <param name="csv"></param>
        public static void WriteCSV(string csv)
        {
        }

        /// <summary>
        /// Info that is always logged.
        /// </summary>
        /// <param name="message">The message string to be written to log, using string.Format</param>
        /// <param name="args">The args to be placed into message</param>
        public static void WriteImportantInfo(string message, params object[] args)
        {
            // With no arguments the message is not passed through string.Format, so literal braces
            // in it do not throw.
            if (args == null || args.Length == 0)
            {
                WriteImportantInfo(message);
            }
            else
            {
                WriteImportantInfo(string.Format(message, args));
            }
        }

        /// <summary>
        /// Info that is always logged.
        /// </summary>
        /// <param name="message">The message string to be written to log</param>
        public static void WriteImportantInfo(string message)
        {
            if (!initialized) return;
            // The thread id is zero-padded to 4 digits, for example "0007|message". Written at any
            // LoggingLevel, even Off.
            nlogger.Info("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, message);
            mySource.TraceInformation(message);
        }

        /// <summary>
        /// Logs a method entering or leaving, as per the provided bool.  inputs has been removed as a param.
        /// </summary>
        /// <param name="entering">True when entering a method, false when leaving</param>
        /// <param name="message">The message string to be written to log</param>
        public static void WriteMethodLog(bool entering, string message)
        {
            if (!initialized) return;
            // Method entry and exit lines are logged only at the Debug and Info style levels. They
            // are suppressed at Error, Warning and Off.
            if (((LoggingLevel == FilterChoices.Error) || (LoggingLevel == FilterChoices.Warning)) || LoggingLevel == FilterChoices.Off) return;
            message = message ?? "";
            try
            {
                // Written at NLog Info level. Filtering depends only on LoggingLevel, because the
                // NLog rule accepts all levels.
                nlogger.Info("{0:D4}|{1} {2}", Thread.CurrentThread.ManagedThreadId, entering ? "Entering" : "Leaving", message);
            }
            catch (Exception ex)
            {
                // A disposed writer, for example during shutdown, turns off all later logging
                // until Initialize runs again. Other exceptions are swallowed.
                if (ex is ObjectDisposedException)
                {
                    LogTrace.initialized = false;

                }
            }
        }


        /// <summary>
        /// When args are present, this overload is chosen over the object[] overload for a string
        /// first argument.
        /// </summary>
        public static void WriteMethodLog(bool entering, string message, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                WriteMethodLog(entering, message);
            }
            else
            {
                WriteMethodLog(entering, string.Format(message, args));
            }
        }
        /// <summary>
        /// Logs a method entering or leaving, as per the provided bool.  No inputs need to be added
        /// Only use method params in the method declaration unless you need to log the inputs.
        /// </summary>
        /// <param name="entering"></param>
        /// <param name="args"></param>
        public static void WriteMethodLog(bool entering, params object[] args)
        {
            StringBuilder argBuilder = new StringBuilder();
            if (args != null)
            {
                foreach (var arg in args)
                {
                    // Each argument is followed by ", ", including the last one. A null argument
                    // adds only the separator. For example, (1, null) gives "1, , ".
                    argBuilder.Append(arg?.ToString() + ", ");
                }
            }
            WriteMethodLog(entering, argBuilder.ToString());
        }
        /// <summary>
        /// Log the entry of a method.
        /// </summary>
        /// <param name="args">The args to be placed into the message</param>
        public static void WriteMethodEnteringLog(string message, params object[] args)
        {
            if (!initialized) return;
            if (((LoggingLevel == FilterChoices.Error) || (LoggingLevel == FilterChoices.Warning)) || LoggingLevel == FilterChoices.Off) return;
            // Frame 1 is the method that called WriteMethodEnteringLog. That name is logged, with
            // the message appended after ": " if one is given.
            var methodReceived = new StackTrace().GetFrame(1).GetMethod().Name;
            if (!string.IsNullOrEmpty(message))
            {
                message = (args != null && args.Any()) ? string.Format(message, args) : message;
                methodReceived += ": " + message;
            }
            WriteMethodLog(true, methodReceived);
        }


        /// <summary>
        /// Log the exit of a method.
        /// </summary>
        /// <param name="args">The args to be placed into message</param>
        public static void WriteMethodLeavingLog(string message, params object[] args)
        {
            if (!initialized) return;
            if (((LoggingLevel == FilterChoices.Error) || (LoggingLevel == FilterChoices.Warning)) || LoggingLevel == FilterChoices.Off) return;
            var methodReceived = new StackTrace().GetFrame(1).GetMethod().Name;
            if (!string.IsNullOrEmpty(message))
            {
                message = (args != null && args.Any()) ? string.Format(message, args) : message;
                methodReceived += ": " + message;
            }
            WriteMethodLog(false, methodReceived);
        }
        #region WriteInfo/Warning/Error
        /// <summary>
        /// Write informational entry to log.
        /// </summary>
        /// <param name="message">The message string to be written to log, using string.Format</param>
        /// <param name="args">The args to be placed into message</param>
        public static void WriteInfo(string message, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                WriteInfo(message);
            }
            else
            {
                WriteInfo(string.Format(message, args));
            }
        }

        /// <summary>
        /// Write informational entry to log.
        /// </summary>
        /// <param name="message">The message string to be written to log</param>
        public static void WriteInfo(string message)
        {
            if (!initialized) return;
            if (((LoggingLevel == FilterChoices.Error) || (LoggingLevel == FilterChoices.Warning)) || LoggingLevel == FilterChoices.Off) return;
            nlogger.Info("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, message);
            mySource.TraceInformation(message);
        }

        /// <summary>
        /// Write warning entry to log.
        /// </summary>
        /// <param name="message">The message string to be written to log, using string.Format</param>
        /// <param name="args">The args to be placed into message</param>
        public static void WriteWarning(string message, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                WriteWarning(message);
            }
            else
            {
                WriteWarning(string.Format(message, args));
            }
        }

        /// <summary>
        /// Write warning entry to log.
        /// </summary>
        /// <param name="message">The message string to be written to log</param>
        public static void WriteWarning(string message)
        {
            if (!initialized) return;
            // Warnings are dropped only at Error and Off. At the Warning level they are still
            // written.
            if (((LoggingLevel == FilterChoices.Error) || (LoggingLevel == FilterChoices.Off))) return;

            try
            {
                nlogger.Warn("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, message);
                mySource.TraceInformation(message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Write error entry to log with error code.  This writes to all logs.
        /// </summary>
        /// <param name="error_code">Numeric error code passed to log</param>
        /// <param name="message">The message string to be written to log, using string.Format</param>
        /// <param name="args">The args to be placed into message</param>
        public static void WriteError(uint error_code, string message, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                WriteError(string.Format("{0} - {1}", error_code, message));
            }
            else
            {
                WriteError(string.Format("{0} - {1}", error_code, string.Format(message, args)));
            }
        }

        /// <summary>
        /// Write error entry to log.  This writes to all logs.
        /// </summary>
        /// <param name="message">The message string to be written to log, using string.Format</param>
        /// <param name="args">The args to be placed into message</param>
        public static void WriteError(string message, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                WriteError(message);
            }
            else
            {
                WriteError(string.Format(message, args));
            }
        }

        /// <summary>
        /// Write error entry to log.  This writes to all logs.
        /// </summary>
        /// <param name="message">The message string to be written to log</param>
        public static void WriteError(string message)
        {
            if (!initialized) return;
            if (LoggingLevel == FilterChoices.Off) return;
            nlogger.Error("{0:D4}|{1}", Thread.CurrentThread.ManagedThreadId, message);
            // Errors are sent to the trace source at Information level, so window and file
            // listeners cannot tell them apart from plain info lines.
            mySource.TraceInformation(message);
        }

        /// <summary>
        /// Write error entry to log with exception data. This writes to all logs.
        /// </summary>
        /// <param name="exception">An exception to be parsed</param>
        public static void WriteError(Exception exception)
        {
            // Frame 2 skips GetCurrentMethod and this method, so it names the method that called
            // WriteError.
            WriteError($"An error occurred in {GetCurrentMethod(2)}. Error: {exception}");
        }

        /// <summary>
        /// Write error entry to log with error code.
        /// </summary>
        /// <param name="error_code">Numeric error code passed to log</param>
        /// <param name="exception">An exception to be parsed</param>
        /// <param name="action">An action describing what was being executed before the error</param>
        public static void WriteError(uint error_code, Exception exception, string action = null)
        {
            if (!string.IsNullOrEmpty(action))
            {
                // Frame 2 also names the caller of this overload. This holds only as long as this
                // overload calls GetCurrentMethod directly.
                WriteError($"{error_code} - {action} - An error occurred in {GetCurrentMethod(2)}. Error: {exception}");
            }
            else
            {
                WriteError($"{error_code} - An error occurred in {GetCurrentMethod(2)}. Error: {exception}");
            }
        }
        #endregion
        #region File Writing
        /// <summary>
        ///  Append to a file.  File is created it DNE.  File's full path is accepted
        /// </summary>
        /// <param name="path">Full path to the target file</param>
        /// <param name="message">The message to be added to file, using string.Format</param>
        /// <param name="args">The args to be placed into message</param>
        /// <returns>Success of append</returns>
        public static bool WriteToFile(string path, string message, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return WriteToFile(path, message);
            }
            return WriteToFile(path, string.Format(message, args));
        }
        /// <summary>
        /// Append to a file.  File is created it DNE.  File's full path is accepted
        /// </summary>
        /// <param name="path">Full path to the target file</param>
        /// <param name="message">The message to be added to file</param>
        /// <returns>Success of append</returns>
        public static bool WriteToFile(string path, string message)
        {
            try
            {
                // Opens, appends and closes the file on every call. A missing file is created, but
                // a missing directory throws, which is caught, and the call returns false.
                using (StreamWriter file = File.AppendText(path))
                {
                    file.WriteLine(message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
            return true;            
        }
        #endregion

    }

}
