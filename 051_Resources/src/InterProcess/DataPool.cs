using System;
using System.IO;
using System.Reflection;

namespace Resources.InterProcess
{
    /// <summary>
    /// The data pool of the UA server. This part holds its static settings: the separator of the
    /// item paths and the folders of the program and of this assembly.
    /// </summary>
    public partial class DataPool
    {
        /// <summary>
        /// Separates the parts of a data pool path, e.g. "_System->Diagnostics->ReadOnly".
        /// </summary>
        public static string Separator { get; set; } = "->";

        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string ExcecutableDirectory => AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, '\\');

        /// <summary>
        /// The folder of this assembly.
        /// </summary>
        public static string AssemblyDirectory => Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
    }
}
