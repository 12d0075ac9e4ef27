using System;
using System.Diagnostics;
using System.IO;

namespace Expert_Service
{
    public static class ServiceLogTrace // renamed so the service's calls reach Debugging.LogTrace, which its constructor initialises
    {
        public static TextWriterTraceListener MainListener;
        public static string MainFilePath;

        //Creates a trace source.
        public static TraceSource mySource = new TraceSource("OPC Expert Service Log");
        
        //Sets up listeners and file for writing.
        public static void Intialize()
        {
            try
            {
                string currentWorkingDirectory = Directory.GetCurrentDirectory(); //Get current working directory of the main app
                string LogDirectory = Path.Combine(currentWorkingDirectory, "Expert Service Log Files");

                Directory.CreateDirectory(LogDirectory);//Create the log directory in the working directory.
                // GetFullPath resolves against the working directory, so this is the same folder
                // as LogDirectory. Date and time parts are not zero-padded, so file names do not
                // sort by time.
                MainFilePath = Path.GetFullPath("Expert Service Log Files") +
                                                  "\\Expert Service Log Files " +
                                                  DateTime.Now.Year + "-" +
                                                  DateTime.Now.Month + "-" + DateTime.Now.Day +
                                                  "--" + DateTime.Now.Hour + "-" +
                                                  DateTime.Now.Minute + "-" + DateTime.Now.Second + ".txt";

                MainListener = new TextWriterTraceListener(MainFilePath, "MainServiceListener");
                mySource.Switch = new SourceSwitch("MainServiceSwitch");
                // Removing the default listener keeps messages out of the debugger output, so they
                // go only to the file.
                mySource.Listeners.Remove("Default");
                mySource.Listeners.Add(MainListener);
                mySource.Switch.Level = SourceLevels.All;

                ((StreamWriter)MainListener.Writer).AutoFlush = true; //enables handling of logging information without explicity flushing traces.
            }
            catch (Exception e)
            {
                WriteError("There was a problem in Initialize() in LogTrace.cs, exception: " + e.Message);
            }
        }

        public static void WriteInfo(string s)
        {
            // Event ids 0, 1 and 2 mark information, warning and error.
            mySource.TraceEvent(TraceEventType.Information, 0, s);
        }

        public static void WriteWarning(string s)
        {
            mySource.TraceEvent(TraceEventType.Warning, 1, s);
        }

        public static void WriteError(string s)
        {
            mySource.TraceEvent(TraceEventType.Error, 2, s);
        }


    }
}
