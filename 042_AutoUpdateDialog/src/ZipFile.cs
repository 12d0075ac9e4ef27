using System;
using System.Reflection;

namespace Auto_Update_Dialog
{
    /// <summary>
    /// Zip archive calls on the embedded DotNetZip library (Program.GetZipAssemblyRaw), through
    /// reflection like the unzip step.
    /// </summary>
    static class ZipFile
    {
        private static Type m_type;

        private static Type ZipType
        {
            get
            {
                if (m_type == null)
                    m_type = Assembly.Load(Program.GetZipAssemblyRaw()).GetType("Ionic.Zip.ZipFile");
                return m_type;
            }
        }

        public static object CreateZipFile() => Activator.CreateInstance(ZipType);

        /// <summary>
        /// Adds a folder with its content under its own name at the root of the archive.
        /// </summary>
        public static void AddDirectory(object zip, string path)
        {
            ZipType.GetMethod("AddDirectory", new[] { typeof(string), typeof(string) }).Invoke(zip, new object[] { path, System.IO.Path.GetFileName(path) });
        }

        public static void AddFile(object zip, string path)
        {
            ZipType.GetMethod("AddFile", new[] { typeof(string), typeof(string) }).Invoke(zip, new object[] { path, "" });
        }

        public static void Save(object zip, string path)
        {
            ZipType.GetMethod("Save", new[] { typeof(string) }).Invoke(zip, new object[] { path });
        }

        public static void Dispose(object zip)
        {
            (zip as IDisposable)?.Dispose();
        }
    }
}
