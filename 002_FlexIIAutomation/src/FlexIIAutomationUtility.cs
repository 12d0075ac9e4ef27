/*
 * Static tracing used across the library. Four filter flags enable system, error, general and
 * verbose messages. Each enabled message gets a timestamp and thread id prefix, is formatted, and
 * is written synchronously by one private instance. That instance appends to an hourly log file
 * under LogPath. When a new file is created, entries in that folder older than seven days are
 * deleted.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using IO=System.IO;

namespace FlexIIAutomation
{
    public class FlexIIAutomationUtility
    {
        /// <summary>
        /// The single instance that keeps the current file name and hour; the private constructor
        /// prevents others.
        /// </summary>
        private static FlexIIAutomationUtility instance = new FlexIIAutomationUtility();

        public static bool SystemFilter { get; set; }
        public static bool ErrorFilter { get; set; }
        public static bool GeneralFilter { get; set; }
        public static bool VerboseFilter { get; set; }

        /// <summary>
        /// Error messages are tagged "-ERROR-" and appear only while ErrorFilter is on.
        /// </summary>
        public static void ErrorTrace(string traceMessage, params object[] formatParameters)
        {
            if (ErrorFilter)
                CommonTrace("-ERROR-" + traceMessage, formatParameters);
        }

        public static void SystemTrace(string traceMessage, params object[] formatParameters)
        {
            if (SystemFilter)
                CommonTrace(traceMessage, formatParameters);
        }

        public static void GeneralTrace(string traceMessage, params object[] formatParameters)
        {
            if (GeneralFilter)
                CommonTrace(traceMessage, formatParameters);
        }

        public static void VerboseTrace(string traceMessage, params object[] formatParameters)
        {
            if (VerboseFilter)
                CommonTrace(traceMessage, formatParameters);
        }

        //-----------------------------------------------------------------------
        // PROTECTED
        //-----------------------------------------------------------------------
        internal static string FormatMessage(string traceMessage, params object[] formatParameters)
        {
            string errorMessage = string.Empty;

            try
            {
                // A bad format string, such as an unclosed brace or an index past the arguments,
                // gives the fallback text instead of an exception.
                errorMessage = string.Format(traceMessage, formatParameters);
            }
            catch
            {
                errorMessage = "*** Exception *** Trace Format Error *** - " + traceMessage;
            }
            return errorMessage;
        }

        //-----------------------------------------------------------------------
        // PRIVATE
        //-----------------------------------------------------------------------
        private static string TracePrefix()
        {
            string prefix;

            // *POOL* marks thread-pool threads; the prefix starts a new line and uses the
            // round-trip "o" timestamp.
            if (Thread.CurrentThread.IsThreadPoolThread)
            {
                prefix = string.Format("\r\n{0}[{1}] - *POOL* ", DateTimeOffset.Now.ToString("o"), Thread.CurrentThread.ManagedThreadId.ToString());
            }
            else
            {
                prefix = string.Format("\r\n{0}[{1}] -", DateTimeOffset.Now.ToString("o"), Thread.CurrentThread.ManagedThreadId.ToString());
            }
            return prefix;
        }

        public static void CommonTrace(string traceMessage, params object[] formatParameters)
        {
            StringBuilder sb = new StringBuilder(TracePrefix(),128);
            // Without parameters the text is appended as is, so braces in it are kept literally.
            if (formatParameters.Length > 0)
                sb.Append(FormatMessage(traceMessage, formatParameters));
            else
                sb.Append(traceMessage);
            instance.LogToFile(sb.ToString());
        }

        internal static string LogPath { get; set; }

        private TimeSpan fileLifetime { get; set; }

        private int m_currentLogFileHour;
        private string m_currentLogFileName = string.Empty;

        private FlexIIAutomationUtility()
        {
        }

        public void LogToFile(string message)
        {
            // Create a FileName based on the time.  Start a new file EVERY HOUR
            var traceTime = DateTimeOffset.Now;

            // A new name is made on the first write and whenever the clock hour differs from the
            // last one; the name carries the timestamp to the second.
            if (m_currentLogFileName.Length == 0 || m_currentLogFileHour != traceTime.Hour)
            {
                if (!Directory.Exists(LogPath))
                {
                    Directory.CreateDirectory(LogPath);
                }
                // Sets the seven-day age limit that PurgeLogs uses.
                fileLifetime = new TimeSpan(7, 0, 0, 0);

                StringBuilder sb = new StringBuilder(100);
                sb.Append("FlexII_Automation_");
                sb.Append(traceTime.ToString("yyyy-MM-dd_HHmmss"));
                m_currentLogFileName = sb.ToString();

                m_currentLogFileName = LogPath + @"\" + m_currentLogFileName + ".Log";

                // Force new filename after an hour
                m_currentLogFileHour = traceTime.Hour;
            }

            // Start of the critical Section

            try
            {
                // Serializes writes and purging within this process.
                lock (this)
                {
                    if (!IO.File.Exists(m_currentLogFileName))
                    {
                        // Purging happens only when a new file is about to be created.
                        PurgeLogs();
                        using (StreamWriter sw = File.CreateText(m_currentLogFileName))
                        // Avoid text corruption from other threads in class library - log loss is better than log corruption
                        {
                            sw.Write(message);
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = File.AppendText(m_currentLogFileName))
                        // Avoid text corruption from other threads in class library - log loss is better than log corruption
                        {
                            sw.Write(message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Write failures go to the console only, so tracing never throws to callers.
                Console.WriteLine(ex.Message);
            }

        }

        public static void LogException(string method, Exception exception)
        {
            StringBuilder sb = new StringBuilder("\n*********", 256);
            sb.Append('\n');
            sb.Append(exception.GetType().Name);
            sb.Append(" caught in ");
            sb.Append(method);
            sb.Append('\n');
            sb.Append(exception.Message);
            sb.Append('\n');
            if (exception.InnerException != null)
            {
                sb.Append(exception.InnerException.Message);
                sb.Append('\n');
            }
            // With GeneralFilter off, the short form goes out through ErrorTrace; with it on, the
            // stack trace is added and sent through GeneralTrace.
            if (GeneralFilter == false)
            {
                ErrorTrace("Exception - " + sb.ToString());
            }
            else
            {
                sb.Append('\n');
                sb.Append("STACK TRACE:");
                sb.Append('\n');
                sb.Append(exception.StackTrace);
                sb.Append('\n');
                sb.Append("*********");
                sb.Append('\n');
                GeneralTrace(sb.ToString());
            }
        }

        // Try to avoid multi-threaded race conditions in class library.
        private void PurgeLogs()
        {
            DateTimeOffset now = DateTimeOffset.Now;
            
            try
            {
                // Every entry in LogPath is checked, whatever its name, and compared to the
                // seven-day lifetime by creation time.
                foreach (string fileName in Directory.GetFileSystemEntries(LogPath))
                {
                    // Have to go all the way to 2 dates to get now and CreateTime int the same units

                    DateTimeOffset fileCreateTime = Directory.GetCreationTime(fileName);

                    if (now - fileCreateTime > fileLifetime)
                    {
                        // Attributes are reset first so that a read-only file can still be
                        // deleted.
                        File.SetAttributes(fileName, FileAttributes.Normal);
                        try
                        {
                            // A file that cannot be deleted is skipped, and any other failure ends
                            // the purge silently.
                            File.Delete(fileName);
                        }
                        catch
                        { }
                    }
                }
            }
            catch (Exception)
            { }
        }
    }
}
