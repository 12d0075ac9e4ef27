using Logging;
using PlugIn;
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using PlugIn.Helpers;
using System.Reflection;
using System.IO;

namespace OPC_Expert_Modbus_Plugin_Server
{
    /// <summary>
    /// Static logging and helper functions shared across the plugin; logging to the tracker is
    /// skipped until InitializeLogTracker has run.
    /// </summary>
    public class Utilities
    {
        public static Debugging.LogTracker Logger;
        private static string RequestLogPath;

        //Helper function used in demo plugin to complect complex xml typedefintions.
        public static bool XmlTryParse<T>(string xml, out T result)
        {
            // On any deserialize error result stays default(T) and false is returned.
            result = default(T);

            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var reader = new StringReader(xml))
                {
                    result = (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        //This is how you can look up the linktime of the plugin running.
        //From https://stackoverflow.com/questions/1600962/displaying-the-build-date
        public static DateTime GetLinkerTime(Assembly assembly, TimeZoneInfo target = null)
        {
            var filePath = assembly.Location;
            // The PE header offset sits at byte 60 of the file, and the linker timestamp is 8
            // bytes into that header.
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;

            // Only the first 2048 bytes are read, so the header must start near the file start.
            var buffer = new byte[2048];

            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                stream.Read(buffer, 0, 2048);

            var offset = BitConverter.ToInt32(buffer, c_PeHeaderOffset);
            // The timestamp is Unix seconds; for example 86400 gives 2 January 1970 UTC.
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + c_LinkerTimestampOffset);
            var epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

            var tz = target ?? TimeZoneInfo.Local;
            var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);

            return localTime;
        }

        public static void InitializeLogTracker(string logpath, string name)
        {
            // An 8-character GUID prefix keeps logger names unique per initialisation, e.g.
            // "Modbus" becomes "Modbus3f2a9c1b".
            var logguid = Guid.NewGuid().ToString().Substring(0, 8);
            Logger = LogManager.GetLogger(name + logguid);
            Logger.Initialize(logpath, string.Format("{0} Logging.{1}", name, logguid));
        }

        public static void WriteLog(Exception exception)
        {
            if (Logger != null)
            {
                // Frame 1 is the caller of WriteLog, so the log names the method that caught the
                // exception.
                Logger.WriteError(string.Format("{0} - {1} : {2}", new StackTrace().GetFrame(1).GetMethod().Name, exception.GetType().Name, exception.ToString()));
            }
        }

        public static void WriteLog(string format, params object[] obj)
        {
            if (Logger != null)
            {
                // A null argument array writes the format text as-is, so braces in it do not break
                // string.Format.
                Logger.WriteInfo((obj == null) ? format : string.Format(format, obj));
            }
            Console.WriteLine((obj == null) ? format : string.Format(format, obj));
        }

        public static void WriteError(string format, params object[] obj)
        {
            if (Logger != null)
            {
                Logger.WriteError((obj == null) ? format : string.Format(format, obj));
            }
            Console.WriteLine((obj == null) ? format : string.Format(format, obj));
        }
    }

}
