using System;
using System.IO;
using System.Text;

namespace ConsoleAttachment
{
    /// <summary>
    /// Attaches a console to an open file
    /// </summary>
    class Program
    {
        private static readonly object m_lock = new object();         // object that locks the file
        private static long m_index = 0;                              // position in the file that has been written
        private static FileSystemWatcher m_file_watcher;              // checks if the file has been changed

        static void Main(string[] args)
        {
            try
            {
                if (args != null && args.Length > 0)
                {
                    var path = args[0];
                    var exists = File.Exists(path);

                    if (exists)
                    {
                        Console.Title = Path.GetFileName(path);
                        // The first read runs before the watcher starts and prints the whole file
                        // from offset zero.
                        Read(path);
                        InitializeLogFileWatcher(path);
                    }
                    else
                    {
                        Console.WriteLine("File does not exist: \"" + args[0] + "\"");
                    }
                }
                else
                {
                    Console.WriteLine("No file path to attach");
                }
            }
            catch (Exception xcp)
            {
                Console.WriteLine(xcp);
            }

            // Blocks Main so the watcher keeps running until input arrives.
            Console.Read();
        }

        /// <summary>
        /// Start watching the file for changes
        /// </summary>
        /// <param name="path">Path of file</param>
        private static void InitializeLogFileWatcher(string path)
        {
            var direcory = Path.GetDirectoryName(Path.GetFullPath(path));

            // The path is made absolute first, so a bare file name still yields its directory.
            if (!string.IsNullOrEmpty(direcory))
            {
                m_file_watcher = new FileSystemWatcher(direcory);
                m_file_watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime | NotifyFilters.Security;
                m_file_watcher.Changed += new FileSystemEventHandler(M_file_watcher_Changed);
                m_file_watcher.Filter = Path.GetFileName(path);
                m_file_watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Read the console log
        /// </summary>
        /// <param name="path">Path of file</param>
        private static void Read(string path)
        {
            try
            {
                // The watcher raises Changed on thread-pool threads and one write can raise
                // several events; the lock keeps reads from overlapping and m_index from being
                // updated twice for the same bytes.
                lock (m_lock)
                {
                    // FileShare.ReadWrite lets the file be opened while another process still has
                    // it open for writing.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs, Encoding.Default))
                    {
                        // Resumes where the last read stopped, so each call prints only bytes
                        // appended since then. If the file was truncated below m_index, reading
                        // starts again from offset zero.
                        if (m_index > fs.Length)
                            m_index = 0;
                        m_index = sr.BaseStream.Seek(m_index, SeekOrigin.Begin);
                        string output = sr.ReadToEnd();
                        Console.Write(output);
                        // Position is taken after ReadToEnd, which has consumed the whole stream,
                        // so it equals the file length at the time of the read.
                        m_index = sr.BaseStream.Position;
                    }
                }
            }
            catch (Exception xcp)
            {
                Console.WriteLine(xcp);
            }
        }

        /// <summary>
        /// The log file has been changes
        /// </summary>
        private static void M_file_watcher_Changed(object sender, FileSystemEventArgs e)
        {
            Read(e.FullPath);
        }
    }
}
