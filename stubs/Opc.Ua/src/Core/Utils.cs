// Stands in for the OPC UA .NET stack: the Utils helpers (tracing, comparison, assembly and certificate helpers).
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;

namespace Opc.Ua
{
    public static partial class Utils
    {
        public const string UriSchemeOpcTcp = "opc.tcp";
        public static class TraceMasks
        {
            public const int None = 0;
            public const int Error = 1;
            public const int Information = 2;
            public const int StackTrace = 4;
            public const int Service = 8;
            public const int ServiceDetail = 16;
            public const int Operation = 32;
            public const int OperationDetail = 64;
            public const int StartStop = 128;
            public const int ExternalSystem = 256;
            public const int Security = 512;
            public const int All = 0x3FF;
        }

        private static readonly object s_traceLock = new object();
        private static string s_traceFile;
        private static int s_traceMasks = TraceMasks.Error | TraceMasks.Information | TraceMasks.StartStop | TraceMasks.Security;

        /// <summary>The trace file and mask set by the application's trace configuration.</summary>
        public static void SetTraceOutput(string traceFile, int traceMasks)
        {
            lock (s_traceLock)
            {
                s_traceFile = string.IsNullOrEmpty(traceFile) ? null : GetAbsoluteFilePath(ReplaceSpecialFolderNames(traceFile), true, false, true);
                s_traceMasks = traceMasks;
            }
        }
        public static int TraceMask => s_traceMasks;

        public static void Trace(string format, params object[] args) => Trace(TraceMasks.Information, format, args);
        public static void Trace(Exception e, string format, params object[] args) => Trace(TraceMasks.Error, Format(format, args) + Environment.NewLine + e);
        public static void Trace(int traceMask, string format, params object[] args)
        {
            if ((s_traceMasks & traceMask) == 0) return;
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + Format(format, args);
            System.Diagnostics.Trace.WriteLine(line);
            lock (s_traceLock)
            {
                if (s_traceFile == null) return;
                try { File.AppendAllText(s_traceFile, line + Environment.NewLine); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
        public static void LogInfo(string format, params object[] args) => Trace(TraceMasks.Information, format, args);
        public static void LogError(string format, params object[] args) => Trace(TraceMasks.Error, format, args);
        public static void LogError(Exception e, string format, params object[] args) => Trace(e, format, args);
        public static void LogWarning(string format, params object[] args) => Trace(TraceMasks.Information, format, args);
        public static void LogCertificate(EventId eventId, string message, X509Certificate2 certificate)
            => Trace(TraceMasks.Security, "{0} [{1}] [{2}]", message, certificate?.Subject, certificate?.Thumbprint);
        public static void LogCertificate(string message, X509Certificate2 certificate) => LogCertificate(default(EventId), message, certificate);

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0) return format;
            try { return string.Format(CultureInfo.InvariantCulture, format, args); } catch (FormatException) { return format; }
        }

        public static bool IsEqual(object value1, object value2)
        {
            if (ReferenceEquals(value1, value2)) return true;
            if (value1 == null) return value2 is NodeId n ? n.IsNullNodeId : value2 is ExpandedNodeId e && e.IsNull;
            if (value2 == null) return IsEqual(value2, value1);
            if (value1 is Array a1 && value2 is Array a2)
            {
                if (a1.Length != a2.Length) return false;
                IEnumerator e1 = a1.GetEnumerator(), e2 = a2.GetEnumerator();
                while (e1.MoveNext() && e2.MoveNext()) if (!IsEqual(e1.Current, e2.Current)) return false;
                return true;
            }
            if (value1 is IEncodeable enc1 && value2 is IEncodeable enc2) return enc1.IsEqual(enc2);
            return value1.Equals(value2);
        }

        public static T Clone<T>(T value) where T : class => (T)Clone((object)value);
        public static object Clone(object value)
        {
            switch (value)
            {
                case null: return null;
                case Array a: return a.Clone();
                case ICloneable c: return c.Clone();
                case NodeId n: return new NodeId(n);
                case ExpandedNodeId e: return new ExpandedNodeId(e);
                case DataValue d: return new DataValue(d);
                case QualifiedName q: return new QualifiedName(q);
                case LocalizedText l: return new LocalizedText(l);
            }
            return value;
        }

        public static Uri ParseUri(string uri)
        {
            if (string.IsNullOrEmpty(uri)) return null;
            return Uri.TryCreate(uri, UriKind.Absolute, out Uri result) ? result : null;
        }

        public static string GetHostName() => System.Net.Dns.GetHostName();

        public static string ReplaceLocalhost(string uri, string hostname = null)
        {
            if (uri == null) return null;
            int i = uri.IndexOf("localhost", StringComparison.OrdinalIgnoreCase);
            return i < 0 ? uri : uri.Substring(0, i) + (hostname ?? GetHostName()) + uri.Substring(i + 9);
        }

        public static string ReplaceSpecialFolderNames(string input)
        {
            if (string.IsNullOrEmpty(input) || input[0] != '%') return input;
            int end = input.IndexOf('%', 1);
            if (end < 0) return input;
            string name = input.Substring(1, end - 1);
            string folder = null;
            if (Enum.TryParse(name, true, out Environment.SpecialFolder sf)) folder = Environment.GetFolderPath(sf);
            else if (string.Equals(name, "LocalFolder", StringComparison.OrdinalIgnoreCase)) folder = AppDomain.CurrentDomain.BaseDirectory;
            else folder = Environment.GetEnvironmentVariable(name);
            return folder == null ? input : folder + input.Substring(end + 1);
        }

        /// <summary>Resolves a relative path against the current folder, then the executable's folder.</summary>
        public static string GetAbsoluteFilePath(string filePath, bool checkCurrentDirectory, bool throwOnError, bool createAlways)
        {
            if (string.IsNullOrEmpty(filePath)) return filePath;
            filePath = ReplaceSpecialFolderNames(filePath).Replace('\\', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(filePath))
            {
                if (File.Exists(filePath) || createAlways) return filePath;
            }
            else
            {
                if (checkCurrentDirectory)
                {
                    string p = Path.GetFullPath(filePath);
                    if (File.Exists(p)) return p;
                }
                string q = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);
                if (File.Exists(q)) return q;
                if (createAlways)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(q));
                    return q;
                }
            }
            if (throwOnError) throw new ServiceResultException(StatusCodes.BadConfigurationError, "File does not exist: " + filePath);
            return null;
        }

        public static string GetAbsoluteDirectoryPath(string dirPath, bool checkCurrentDirectory, bool throwOnError, bool createAlways = false)
        {
            if (string.IsNullOrEmpty(dirPath)) return dirPath;
            dirPath = ReplaceSpecialFolderNames(dirPath).Replace('\\', Path.DirectorySeparatorChar);
            string full = Path.IsPathRooted(dirPath) ? dirPath : Path.Combine(checkCurrentDirectory ? Directory.GetCurrentDirectory() : AppDomain.CurrentDomain.BaseDirectory, dirPath);
            if (Directory.Exists(full)) return full;
            if (createAlways) { Directory.CreateDirectory(full); return full; }
            if (throwOnError) throw new ServiceResultException(StatusCodes.BadConfigurationError, "Directory does not exist: " + dirPath);
            return null;
        }

        public static string GetAssemblySoftwareVersion() => (Assembly.GetEntryAssembly() ?? typeof(Utils).Assembly).GetName().Version?.ToString() ?? "1.0.0.0";
        public static string GetAssemblyBuildNumber() => ((Assembly.GetEntryAssembly() ?? typeof(Utils).Assembly).GetName().Version?.Build ?? 0).ToString(CultureInfo.InvariantCulture);
        public static DateTime GetAssemblyTimestamp()
        {
            try { return File.GetLastWriteTimeUtc((Assembly.GetEntryAssembly() ?? typeof(Utils).Assembly).Location); } catch (Exception) { return DateTime.MinValue; }
        }

        /// <summary>The data member name of a property: the Name of its [DataMember], or null if it has none.</summary>
        public static string GetDataMemberName(PropertyInfo property)
        {
            object[] attributes = property.GetCustomAttributes(typeof(DataMemberAttribute), true);
            if (attributes == null || attributes.Length == 0) return null;
            DataMemberAttribute dm = (DataMemberAttribute)attributes[0];
            return string.IsNullOrEmpty(dm.Name) ? property.Name : dm.Name;
        }

        public static X509Certificate2 ParseCertificateBlob(byte[] certificateData)
        {
            if (certificateData == null || certificateData.Length == 0) return null;
            try { return new X509Certificate2(certificateData); }
            catch (Exception e) { throw new ServiceResultException(StatusCodes.BadCertificateInvalid, "Could not parse DER encoded form of an X509 certificate.", e); }
        }

        public static HashAlgorithmName GetRSAHashAlgorithmName(uint hashSizeInBits)
            => hashSizeInBits <= 160 ? HashAlgorithmName.SHA1 : hashSizeInBits <= 256 ? HashAlgorithmName.SHA256 : hashSizeInBits <= 384 ? HashAlgorithmName.SHA384 : HashAlgorithmName.SHA512;


        public static DateTime TimeBase => new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static void SilentDispose(object obj) { try { (obj as IDisposable)?.Dispose(); } catch (Exception) { } }
    }
}
