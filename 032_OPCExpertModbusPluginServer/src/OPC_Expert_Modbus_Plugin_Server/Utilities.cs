/*
 * Static helpers for the plug-in: XML deserialization that reports failure instead of throwing,
 * reading an assembly's link time from its PE header, and a shared log tracker that the logging
 * methods write through. InitializeLogTracker must run before logging reaches the tracker; until
 * then WriteLog(Exception) does nothing and the string overloads only print to the console.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Logging;

namespace OPC_Expert_Modbus_Plugin_Server
{
    public class Utilities
    {
        public static Debugging.LogTracker Logger;
        private static string RequestLogPath;

        /// <summary>
        /// Any exception, including malformed XML, gives false and leaves result at default(T).
        /// </summary>
        public static bool XmlTryParse<T>(string xml, out T result)
        {
            result = default(T);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (TextReader reader = new StringReader(xml))
                {
                    result = (T)serializer.Deserialize(reader);
                }

            }
            catch (Exception x)
            {
                return false;
            }
            return true;
        }

        #region Common Logger Functions
        public static DateTime GetLinkerTime(System.Reflection.Assembly assembly, TimeZoneInfo target = null)
        {
            var filePath = assembly.Location;
            // Offset 60 in the DOS header holds the file position of the PE signature; the COFF
            // link timestamp sits 8 bytes after it, past the 4-byte signature, the 2-byte machine
            // and the 2-byte section count.
            const int cPeHeaderOffset = 60;
            const int cLinkerTimestampOffset = 8;

            var buffer = new byte[2048];

            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                stream.Read(buffer, 0, 2048);

            var offset = BitConverter.ToInt32(buffer, cPeHeaderOffset);
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + cLinkerTimestampOffset);
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // The timestamp counts seconds since the Unix epoch in UTC, and is then converted to
            // the target zone, or the local zone when none is given.
            var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

            var tz = target ?? TimeZoneInfo.Local;
            var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);

            return localTime;
        }

        public static void InitializeLogTracker(string logpath, string name)
        {
            // The first 8 hex characters of a new GUID make each call's logger name distinct.
            string guid = Guid.NewGuid().ToString().Substring(0, 8);
            Logger = LogManager.GetLogger(name + guid);
            Logger.Initialize(logpath, string.Format("{0} Logging.{1}", name,guid));
        }

        public static void WriteLog(Exception exception)
        {
            if (Logger == null) return;
            // Frame 1 of the stack trace is the method that called WriteLog, so the log entry
            // names the caller.
            Logger.WriteError(string.Format("{0} - {1} : {2}",
        new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name, exception.GetType().Name, exception.ToString()));
        }

        public static void WriteLog(string format, params object[] obj)
        {
            // Calling with no arguments passes an empty array rather than null, so the text still
            // goes through string.Format and literal braces must be doubled.
            Logger?.WriteInfo((obj == null ? format : string.Format(format, obj)));
            Console.WriteLine(obj == null ? format : string.Format(format, obj));
        }

         public static void WriteError(string format, params object[] obj)
        {
            Logger?.WriteError((obj == null ? format : string.Format(format, obj)));
            Console.WriteLine(obj == null ? format : string.Format(format, obj));
        }


        #endregion

    }
}
