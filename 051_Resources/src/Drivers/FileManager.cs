/*
 * Keeps the list of CSV archive files in one directory in name order, creates new files headed by
 * a title line, and moves a read cursor through them. BuildFileTimeReference keeps the list in
 * step with the disk: it rescans the directory, appends paths it has not seen, drops paths that
 * are gone, and refreshes the name counter and file title. AddNewFile checks the total size limit
 * before creating a file, deleting the first-listed files when buffering is allowed, then takes
 * the name from FileNameGenerator. Readers advance with CheckForNextFile and GetNextFile, which
 * share m_currentfileindex with RemoveFileReference and ResetToStart under m_currentfileindexlock.
 * HeaderFormats supplies the title line that new files start with and stores its custom columns as
 * XML attributes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

using Opc.Ua;
using Resources;
using LiteInterfaces;
using Opc.Ua.Security.Certificates;
using Opc.Ua.Configuration;
using Microsoft.VisualBasic.FileIO;

namespace Resources.Drivers
{
    public partial class FileManager
    {
        #region public class HeaderFormats
        [Serializable]
        public partial class HeaderFormats : System.Xml.Serialization.IXmlSerializable
        {
            /// <summary>
            /// Custom gets a null title and zero columns in SetMembers, and ReadXml falls back to
            /// it when the format attribute is missing or empty.
            /// </summary>
            public enum HeaderFormat : int
            { OneFilePerItem, MultipleItemsPerFile, OneFilePerItemAE, MultipleItemsPerFileAE, Custom };
            #region Static Private members
            /// <summary>
            /// ValidateHeader compares these strings exactly, so a file title only matches if its
            /// spacing after each comma and its letter case are identical.
            /// </summary>
            public static string OneFilePerItem = "Value, Quality, Timestamp, MessageID";
            public static string MultipleItemsPerFile = "Name, Value, Quality, Timestamp, MessageID";
            public static string CustomItems = "Timestamp, Name";
            public static string OneFilePerItemAE = "Event Time, Severity, Source, Condition, Message, Ack Req, MessageID";
            public static string MultipleItemsPerFileAE = "Name, Event Time, Severity, Source, Condition, Message, Ack Req, MessageID";

            /// <summary>
            /// Each count equals the number of comma-separated fields in the matching title above,
            /// for example 4 in "Value, Quality, Timestamp, MessageID".
            /// </summary>
            public static int OneFilePerItemColumnLength = 4;
            public static int MultipleItemsPerFileColumnLength = 5;
            public static int OneFilePerItemAEColumnLength = 7;
            public static int MultipleItemsPerFileAEColumnLength = 8;
            #endregion
            #region Private members
            /// <summary>
            /// Set by the constructor and ReadXml; SetFormat changes the title and count but never
            /// this value.
            /// </summary>
            private HeaderFormat m_format;
            /// <summary>
            /// The line AddHeaderColumn writes as the first line of every new archive file.
            /// </summary>
            private string m_headertitle;
            private int m_columnnumber;
            /// <summary>
            /// This and the two fields below are only set by ReadXml (when a headerformat attribute
            /// is present) and SetCustomProperties.
            /// </summary>
            private string m_seperator;
            private List<string> m_headerformat;
            string m_spreadsheetformat;
            #endregion
            #region Static Methods
            /// <summary>
            /// Exact, case-sensitive match against the four built-in titles; null, an empty string
            /// and the CustomItems title all return false.
            /// </summary>
            public static bool ValidateHeader(string suspect)
            {
                if (suspect == OneFilePerItem)
                    return true;
                else if (suspect == OneFilePerItemAE)
                    return true;
                else if (suspect == MultipleItemsPerFile)
                    return true;
                else if (suspect == MultipleItemsPerFileAE)
                    return true;
                else
                    return false;
            }
            #endregion
            #region IXMLSerializable Implemenation
            public System.Xml.Schema.XmlSchema GetSchema() { return null; }
            public void ReadXml(System.Xml.XmlReader reader)
            {
                // The attribute is named after the enum type, so it is "HeaderFormat". Enum.Parse
                // throws on a name that is not a member.
                string stype = reader.GetAttribute(typeof(HeaderFormat).Name);
                if (stype == null || stype == "")
                    stype = "Custom";
                m_format = (HeaderFormat)Enum.Parse(typeof(HeaderFormat), stype);

                string sep = reader.GetAttribute("seperator");
                if (sep == null)
                    sep = "";

                // Separator, columns and spreadsheet format are replaced only when this attribute
                // exists; otherwise the instance keeps its previous values.
                string columns = reader.GetAttribute("headerformat");
                if (columns != null)
                {
                    m_seperator = sep;
                    // Example: headerformat "Timestamp;Name" with seperator ";" gives the list
                    // ["Timestamp", "Name"].
                    m_headerformat = columns.Split(new string[] { m_seperator }, StringSplitOptions.None).ToList();
                    m_spreadsheetformat = reader.GetAttribute("spreadsheetformat");
                }
                
                // The title and column count are not stored in the XML; they are rebuilt here from
                // the format, so a Custom entry comes back with a null title and zero columns, and
                // any SetFormat values are gone.
                SetMembers(m_format);

                
            }

            public void WriteXml(System.Xml.XmlWriter writer)
            {
                // Writes the same attribute name that ReadXml reads, using the enum member name.
                writer.WriteAttributeString(typeof(HeaderFormat).Name, Format.ToString());
                writer.WriteAttributeString("seperator", m_seperator);
                // Columns are written only when a list exists, so a later ReadXml leaves the
                // separator-dependent fields untouched for this entry.
                if (m_headerformat != null)
                {
                    string[] headercolumns = m_headerformat.ToArray();
                    // Joins with the same separator ReadXml splits on, so ["Timestamp", "Name"]
                    // with ";" is written as "Timestamp;Name".
                    string combine_columns = String.Join(m_seperator, headercolumns);
                    writer.WriteAttributeString("headerformat", combine_columns);
                    writer.WriteAttributeString("spreadsheetformat", m_spreadsheetformat);
                }
            }
            #endregion
            #region Public properties
            public HeaderFormat Format
            {
                get { return m_format; }
            }
            public string HeaderTitle
            {
                get { return m_headertitle; }
            }
            public int ColumnNumber
            {
                get { return m_columnnumber; }
            }
            public string Seperator
            {
                get { return m_seperator; }
            }
            /// <summary>
            /// Returns the stored list itself, so changes made through it alter what WriteXml
            /// writes.
            /// </summary>
            public List<string> Headerformat
            {
                get { return m_headerformat; }
            }
            public string Spreadsheetformat
            {
                get { return m_spreadsheetformat; }
            }
            #endregion
            #region Constructors

            /// <summary>
            /// Fills the title and column count from the built-in table for the chosen format.
            /// </summary>
            public HeaderFormats(HeaderFormat theformat)
            {
                m_format = theformat;
                SetMembers(m_format);
            }
            #endregion
            #region Private Methods
            /// <summary>
            /// The AE formats are given the AE title and column count, and Custom clears both.
            /// </summary>
            private void SetMembers(HeaderFormat format)
            {
                switch (format)
                {
                    case HeaderFormat.OneFilePerItem:
                        m_headertitle = OneFilePerItem;
                        m_columnnumber = OneFilePerItemColumnLength;
                        break;
                    case HeaderFormat.MultipleItemsPerFile:
                        m_headertitle = MultipleItemsPerFile;
                        m_columnnumber = MultipleItemsPerFileColumnLength;
                        break;
                    case HeaderFormat.OneFilePerItemAE:
                        m_headertitle = OneFilePerItemAE;
                        m_columnnumber = OneFilePerItemAEColumnLength;
                        break;
                    case HeaderFormat.MultipleItemsPerFileAE:
                        m_headertitle = MultipleItemsPerFileAE;
                        m_columnnumber = MultipleItemsPerFileAEColumnLength;
                        break;
                    // Also covers any numeric value cast to HeaderFormat that is not a named
                    // member.
                    default:
                        m_headertitle = null;
                        m_columnnumber = 0;
                        break;
                }
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Overrides the title and column count in memory only; the next SetMembers call,
            /// including the one in ReadXml, resets them from the format.
            /// </summary>
            public void SetFormat(string sFormat, int iHeaderCount)
            {
                m_headertitle = sFormat;
                m_columnnumber = iHeaderCount;
            }

            /// <summary>
            /// Stores the caller's list reference, not a copy.
            /// </summary>
            public void SetCustomProperties(string sep, List<string> header, string spreadsheetformat)
            {
                m_seperator = sep;
                m_headerformat = header;
                m_spreadsheetformat = spreadsheetformat;
            }
            #endregion
        }
        #endregion
        #region public struct FileTime
        /// <summary>
        /// Entry in the file lists. Exists and Remove compare entries by value, so two entries with
        /// the same path count as the same file.
        /// </summary>
        public struct FileTime
        {
            private string m_file;
            public FileTime(string file, DateTime starttime)
            {
                m_file = file;
            }
            public string File
            {
                get { return m_file; }
            }
        }
        #endregion

        #region Private Members
        // FileManager Memeber Variables
        private string m_filetitle;
        /// <summary>
        /// Archive directory; every scan, new file and snapshot folder is resolved against it.
        /// </summary>
        private string m_setupfilepath;

        /// <summary>
        /// Supplies the size limit and its buffer flag, the header format and the counter flag used
        /// below.
        /// </summary>
        private CSVSettings m_archivesettings;
        #endregion

        #region public FileManager Properties
        public FileNameGenerator FileNameGenerator { get; set; }
        /// <summary>
        /// True while the generator's counter is zero; AddNewFile and BuildFileTimeReference set
        /// that counter from the last file's name.
        /// </summary>
        public bool IsEmpty
        {
            get { return FileNameGenerator.FileNameCounter == 0; }
        }
        public string FileTitle
        {
            get { return m_filetitle; }
        }

        /// <summary>
        /// Returns the live list, which AddNewFile and BuildFileTimeReference change in place.
        /// </summary>
        public List<FileTime> Files
        {
            get { return m_files; }
        }

        /// <summary>
        /// Speed Files are arranged by item alias alpha numeric order and then by time alpha numeric order
        /// So they should be all filed globally in the correct order.
        /// </summary>
        public Dictionary<string, List<FileTime>> SpeedFiles
        {
            // Keyed by the item's directory path; BuildFileTimeReference and AddNewSpeedFile add
            // to it.
            get { return m_Speedfiles; }
        }

        public bool Initialized
        {
            get { return m_initialized; }
            private set { m_initialized = value; }
        }

        private bool m_initialized = false;

        #endregion

        #region Private FileManager Members

        [NonSerialized]
        private List<FileTime> m_files = new List<FileTime>();
        private Dictionary<string, List<FileTime>> m_Speedfiles = new Dictionary<string, List<FileTime>>();

        /// <summary>
        /// Read cursor into m_files. It can be -1 or past the end for a moment; the GetCurrentFile
        /// overloads clamp it back into range.
        /// </summary>
        private int m_currentfileindex;
        /// <summary>
        /// Counter parsed from the current file name; GetNextFile compares the next name against it
        /// to set FileMissing.
        /// </summary>
        private int m_currentfilenumber;
        private string m_currentitemfile;
        /// <summary>
        /// Guards the changes to m_currentfileindex.
        /// </summary>
        private object m_currentfileindexlock = new object();
        public int CurrentFileIndex
        {
            get { return m_currentfileindex; }
        }
        #endregion
        #region Public members FileManager

        /// <summary>
        /// Set by GetNextFile when the next file's counter is not the previous counter plus one.
        /// </summary>
        public bool FileMissing = false;
        public string sFileMissing = "filemissing";

        /// <summary>
        /// Stops StartSnapShot from starting another snapshot while one is running.
        /// </summary>
        private bool bInSnapShot = false;
        #endregion

        /// <summary>
        /// Incremented once for every file visited by a BuildFileTimeReference scan.
        /// </summary>
        int icount = 0;

        #region FileManager Constructors
        /// <summary>
        /// Does no disk work; Initialize must run before the file list holds anything.
        /// </summary>
        public FileManager(string thelocation, CSVSettings archivesettings)
        {
            m_setupfilepath = thelocation;

            m_archivesettings = archivesettings;
            FileNameGenerator = new FileNameGenerator(archivesettings);
        }
        #endregion

        #region Public FileManager Methods
        /// <summary>
        /// An ExpertException, such as ArchiveFull thrown by AddNewFile, leaves Initialized false;
        /// other exceptions propagate. If the directory cannot be created, no file is made, the
        /// scan finds no directory, and Initialized is still set true.
        /// </summary>
        public void Initialize(bool bCreateFile)
        {
            try
            {
                if (CreateDirectory())
                    if (bCreateFile)
                        CreateInitialFile();

                BuildFileTimeReference(false);

                m_initialized = true;
            }
            catch (ExpertException)
            {
                m_initialized = false;
                return;
            }

        }
        /// <summary>
        /// AddNewFile's returned path is not needed here.
        /// </summary>
        private void CreateInitialFile()
        {
            string sNewFileName = "";
            sNewFileName = AddNewFile();
        }
        /// <summary>
        /// Returns true when the directory already exists or was created; a creation error is
        /// swallowed and reported as false.
        /// </summary>
        private bool CreateDirectory()
        {
            string thedirectory = m_setupfilepath;
            if (!Directory.Exists(thedirectory))
            {
                try
                {
                    Directory.CreateDirectory(thedirectory);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        #region Snapshot methods
        /// <summary>
        /// Returns at once. The copy runs on a background thread, so it does not keep the process
        /// alive at exit.
        /// </summary>
        public void StartSnapShot(string sSnapshotname, int iWaitTime)
        {
            if (!bInSnapShot)
            {
                Thread t = new Thread(() => _StartSnapShot(sSnapshotname, iWaitTime));
                t.IsBackground = true;
                t.Start();
            }
        }

        /// <summary>
        /// After the wait (in minutes, as the trigger dialog gives it), copies the archive's files into the snapshot folder of that name beside them.
        /// </summary>
        private void _StartSnapShot(string sSnapshotname, int iWaitTime)
        {
            bInSnapShot = true;
            try
            {
                // A wait of 0 copies immediately.
                Thread.Sleep(TimeSpan.FromMinutes(iWaitTime));
                string folder = Path.Combine(m_setupfilepath, sSnapshotname);
                Directory.CreateDirectory(folder);
                // Rescans first so files created during the wait are copied too. Copying
                // overwrites, so repeating a snapshot name replaces the earlier copies.
                BuildFileTimeReference(false);
                foreach (FileTime file in Files.ToList())
                    if (File.Exists(file.File))
                        File.Copy(file.File, Path.Combine(folder, Path.GetFileName(file.File)), true);
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("The snapshot \"" + sSnapshotname + "\" of the archive failed: " + e.Message);
            }
            finally
            {
                bInSnapShot = false;
            }
        }
        #endregion

        /// <summary>
        /// Loops rescan, sum, delete until the total falls under the limit or a delete fails.
        /// Example: a limit of 10 with twelve files of 1 MiB each deletes three files, because a
        /// total of exactly 10 still counts as full.
        /// </summary>
        private void ManageArchiveSize()
        {
            bool bcontinue;

            do
            {
                BuildFileTimeReference(false);
                bcontinue = false;
                double dblFileSizeinMB = 0;
                foreach (FileTime thefile in Files)
                {
                    if (File.Exists(thefile.File))
                    {
                        FileInfo fil = new FileInfo(thefile.File);
                        long lsize = fil.Length;
                        dblFileSizeinMB += lsize;
                    }
                }

                // 1048576 bytes is one MiB.
                double totalsize = (dblFileSizeinMB / 1048576);
                if (totalsize >= m_archivesettings.iArchiveTotalLimitValue)
                {   // Size limit on archives
                    if (m_archivesettings.bArchiveTotalLimitBuffer == false)
                    {
                        // Without buffering, a full archive stops file creation instead of
                        // deleting old data.
                        throw new ExpertException(ServerErrorCode.ArchiveFull);
                    }
                    // we are full. Get rid of a file.
                    FileTime file = Files[0];
                    try
                    {
                        File.Delete(file.File);
                        Files.Remove(file);
                        bcontinue = true;
                    }
                    catch (Exception e)
                    {
                        Debugging.LogTrace.WriteError("19091904 - There was an error trying to delete the file " + file.File + " Exception: " + e.Message);
                        bcontinue = false;
                    }
                }
                else
                    bcontinue = false;
            } while (bcontinue);


        }

        /// <summary>
        /// Changes the header that AddHeaderColumn writes into files created after this call; files
        /// that already exist keep their first line.
        /// </summary>
        public void SetFormat(string sFormat, int iHeaderCount)
        {
            if (m_archivesettings != null)
                m_archivesettings.HeaderFormat.SetFormat(sFormat, iHeaderCount);
        }

        public string AddNewFile()
        {
            FileStream thefile;

            // check for max size before adding a new file
            if (m_archivesettings.bArchiveTotalLimit)
            {
                double dblFileSizeinMB = 0;
                // Clearing before the rebuild makes the list match the disk exactly, in sorted
                // order, before the sizes are summed.
                Files.Clear();
                BuildFileTimeReference(false);
                foreach (FileTime thefile1 in Files)
                {
                    if (File.Exists(thefile1.File))
                    {
                        FileInfo fil = new FileInfo(thefile1.File);
                        long lsize = fil.Length;
                        dblFileSizeinMB += lsize;
                    }
                }

                double totalsize = (dblFileSizeinMB / 1048576);
                if (totalsize >= m_archivesettings.iArchiveTotalLimitValue)
                {   // Size limit on archives
                    if (m_archivesettings.bArchiveTotalLimitBuffer == false)
                    {
                        throw new ExpertException(ServerErrorCode.ArchiveFull);
                    }
                    // we are full. Get rid of a file.
                    FileTime file = Files[0];
                    try
                    {
                        File.Delete(file.File);
                        Files.Remove(file);
                    }
                    catch (Exception e)
                    {
                        Debugging.LogTrace.WriteError("19091903 - There was an error trying to delete the file " + file.File + " Exception: " + e.Message);
                    }
                    // One deletion may not be enough; ManageArchiveSize keeps deleting until the
                    // total is under the limit.
                    ManageArchiveSize();
                }
            }
            else { }

            if (Files.Count > 0)
            {
                // The last listed file is the newest because the list is filled in ordinal name
                // order, so its name carries the highest counter in its last five characters:
                // "archive00042" yields 42, a name without a counter 0.
                FileNameGenerator.FileNameCounter = GetTheLastFileCounter();
            }
            // The generator's name is used without an extension; ".csv" is appended here and in
            // the list entry.
            string newfilename = FileNameGenerator.GetFileName();

            thefile = File.Create(newfilename + ".csv");
            // Added before the rescan, so the rescan sees the path as known and leaves it last,
            // which is the entry returned below.
            Files.Add(new FileTime(newfilename + ".csv", new DateTime()));
            AddHeaderColumn(thefile);
            if (thefile != null)
                thefile.Close();

            BuildFileTimeReference(false);

            return Files.Last().File;
        }

        /// <summary>
        /// Records the written title as m_filetitle. Disposing the writer also closes the stream,
        /// and a null title writes an empty line.
        /// </summary>
        private void AddHeaderColumn(FileStream stream)
        {
            using (StreamWriter wtr = new StreamWriter(stream))
            {
                m_filetitle = m_archivesettings.HeaderFormat.HeaderTitle;
                wtr.WriteLine(m_filetitle);
            }
        }

        /// <summary>
        /// The key is the file's directory; a path already listed there is not added again.
        /// </summary>
        public void AddNewSpeedFile(string file)
        {
            string directory = Path.GetDirectoryName(file);

            if (!SpeedFiles.ContainsKey(directory))
                SpeedFiles.Add(directory, new List<FileTime>());

            if (!SpeedFiles[directory].Exists(f => f.File == file))
                SpeedFiles[directory].Add(new FileTime(file, new DateTime()));

        }
        public string GetFilesDirectory()
        {
            return m_setupfilepath;
        }

        /// <summary>
        /// Returns true only when at least one new path was added. Known entries keep their places
        /// and new ones are appended, so the list stays sorted only while new names sort after the
        /// existing ones.
        /// </summary>
        private bool BuildFileTimeReference(bool bCheckSpeedFiles)
        {
            bool bResult = false;
            string[] filenames;
            List<FileTime> deletedfiles;
            //get the files in the directory aphanumuric order which is what we want for the file names.

            if (!Directory.Exists(m_setupfilepath))
            {
                return false;
            }

            try
            {
                if (bCheckSpeedFiles)
                {
                    // Each subfolder of "Item History" holds one item's files. Every call in this
                    // class passes false, so this branch runs only if the flag is true.
                    if (Directory.Exists(m_setupfilepath + "\\Item History"))
                    {
                        string[] dirs = Directory.GetDirectories(m_setupfilepath + "\\Item History");
                        dirs = dirs.OrderBy(f => f).ToArray();
                        foreach (string dir in dirs)
                        {
                            string[] speedfiles = Directory.GetFiles(dir, "*.csv");
                            speedfiles = speedfiles.OrderBy(f => f).ToArray();

                            if (speedfiles.Count() != 0)
                            {
                                foreach (string file in speedfiles)
                                {
                                    DateTime starttime = new DateTime();
                                    icount++;
                                    // A FormatException from this call lands in the catch below,
                                    // which logs it and ends the speed-file scan.
                                    starttime = ReadFirstUpdateTime(file);

                                    if (!SpeedFiles.ContainsKey(dir))
                                    {
                                        SpeedFiles.Add(dir, new List<FileTime>());
                                    }

                                    if (!SpeedFiles[dir].Exists(f => f.File == file))
                                    {
                                        SpeedFiles[dir].Add(new FileTime(file, starttime));
                                        bResult = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Debugging.LogTrace.WriteError("21042301 - There was an error building file references.");
            }


            // Only the top directory is searched, so "Item History" and the snapshot folders are
            // not listed as archive files.
            filenames = Directory.GetFiles(m_setupfilepath, "*.csv");
            if (filenames.Count() == 0)
            {
                // Returns before the pruning, counter and title steps below, so in this case Files
                // keeps its current entries.
                return false;
            }
            filenames = filenames.OrderBy(f => f).ToArray();
            foreach (string file in filenames)
            {
                DateTime starttime = new DateTime();
                icount++;
                if (!Files.Exists(f => f.File == file))
                {
                    Files.Add(new FileTime(file, starttime));
                    bResult = true;
                }
            }
            deletedfiles = new List<FileTime>();
            // Iterates a copy so entries can be collected without changing the list being walked.
            foreach (FileTime file in Files.ToList())
            {
                if (!filenames.Any(f => f == file.File))
                {
                    deletedfiles.Add(file);
                }
            }

            foreach (FileTime file in deletedfiles)
            {
                Files.Remove(file);
            }
           
            // The counter follows the last file name only when the settings enable
            // multiple-file-name counting; otherwise it keeps its value.
            if (m_archivesettings.bMultipleFileNamesCounter)
                FileNameGenerator.FileNameCounter = GetTheLastFileCounter();

            // The title comes from the first file by name, not from the newest file.
            m_filetitle = GetFileTitle(filenames.FirstOrDefault());

            return bResult;
        }

        /// <summary>
        /// Returns the first line of the file, null for an empty file, or "" when opening fails,
        /// with the error logged.
        /// </summary>
        private string GetFileTitle(string filename)
        {
            // Get title
            string result = "";
            try
            {
                FileStream thefile = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader source = new StreamReader(thefile);

                result = source?.ReadLine();

                source.Close();
                thefile.Close();
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("An error occurred trying to open the file: " + filename + " for reading of the title information. Exception: " + e.Message);
            }

            if (HeaderFormats.ValidateHeader(result))
                return result;
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Reads up to the last five characters of the file name, without its extension, as a
        /// number. "archive00042" gives 42. The loop stops before the first character, so a
        /// five-character name gives only its last four, and text that does not parse gives 0.
        /// </summary>
        private int GetTheLastFileCounter()
        {
            int result = 0;
            string tmpresult = Files.Last().File;
            tmpresult = Path.GetFileNameWithoutExtension(tmpresult);
            string lastfivechar = "";
            for (int i = 1; i < tmpresult.Length; i++)
            {
                lastfivechar += tmpresult[tmpresult.Length - i];
                if (i == 5)
                {
                    break;
                }
            }
            lastfivechar = new string(Enumerable.Reverse(lastfivechar).ToArray());
            int.TryParse(lastfivechar, out result);
            if (result < 0)
                result = 0;
            return result;
        }

        /// <summary>
        /// Returns the time in the fourth comma-separated field of the first line starting with
        /// '*'. DateTime.MinValue is returned when no such line exists or on an IOException.
        /// DateTime.Parse uses the current culture and throws on bad text.
        /// </summary>
        private DateTime ReadFirstUpdateTime(string filename)
        {
            string theline = null;
            DateTime firstvalue = DateTime.MinValue;
            string[] insert;

            try
            {
                using (FileStream thefile = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(thefile))
                {
                    theline = sr.ReadLine() ?? "";

                    // If the end of the file is reached first, theline holds the last line read,
                    // and the StartsWith check below rejects it.
                    while ((theline?.FirstOrDefault() != '*') && !sr.EndOfStream)
                    {
                        theline = sr.ReadLine();
                    }
                }
            }
            catch (IOException exception)
            {
                Debugging.LogTrace.WriteError("A IOException occurred in the CSVSimulator: " + exception.ToString());
                return DateTime.MinValue;
            }
            catch (System.OutOfMemoryException exception)
            {
                throw exception;
            }

            insert = null;
            if (!string.IsNullOrEmpty(theline))
                insert = theline.Split(new char[] { ',' });

            if (!string.IsNullOrEmpty(theline) && theline.StartsWith("*"))
                firstvalue = DateTime.Parse(insert[3].Trim());

            return firstvalue;
        }

        /// <summary>
        /// Returns true in every case, including when the path is not in the list.
        /// </summary>
        public bool RemoveFileReference(string sFile)
        {
            // The matches are collected before the lock, and the index moves back once per removed
            // entry at or before it to keep pointing at the same file. It can fall to -1, which GetCurrentFile()
            // resets to 0.
            var removeentries = m_files.Where(t => t.File == sFile).ToArray();
            lock (m_currentfileindexlock)
            {
                foreach (FileTime removeentry in removeentries)
                {
                    int removeindex = m_files.IndexOf(removeentry);
                    m_files.Remove(removeentry);
                    if (removeindex >= 0 && removeindex <= m_currentfileindex)
                        m_currentfileindex--;
                }
            }
            bool bResult = true;

            return bResult;
        }

        #region Getnext and get current
        /// <summary>
        /// Moves the cursor one file forward and returns true if a file exists there. At the end it
        /// steps back and rescans the disk, and tries again only when the rescan added a path, so
        /// the recursion stops once no new files appear.
        /// </summary>
        public bool CheckForNextFile()
        {
            bool bAlreadyUpToDateCurrentFile = false;
            lock (m_currentfileindexlock)
            {
                string sNextFile = null;
                m_currentfileindex++;
                if (m_currentfileindex < m_files.Count)
                    sNextFile = m_files[m_currentfileindex].File;
                else
                {
                    m_currentfileindex--;
                    bAlreadyUpToDateCurrentFile = true;
                }
            }
            if (bAlreadyUpToDateCurrentFile)
            {
                if (CheckForNewFileOnDisk())
                    return CheckForNextFile();
                else
                    return false;
            }
            else
                return true;
        }

        private bool CheckForNewFileOnDisk()
        {
            return BuildFileTimeReference(false);
        }

        /// <summary>
        /// Rebuilds the list when it is empty, clamps the cursor, and opens the file under it. If
        /// opening fails, the list is rebuilt and the file at the same index is opened once more; a
        /// second failure propagates.
        /// </summary>
        public FileStream GetCurrentFile(FileAccess access)
        {
            FileStream returnValue = null;
            if (m_files.Count == 0)
            {
                ReBuildFileTimeReference();
                if (m_files.Count == 0)
                    return null;
            }
            lock (m_currentfileindexlock)
            {
                if (m_currentfileindex >= m_files.Count)
                    m_currentfileindex = m_files.Count - 1;
                if (m_currentfileindex < 0)
                    m_currentfileindex = 0;
            }
            // Parsing the counter takes the five characters before ".csv": "archive00042.csv"
            // gives 42. A name that does not fit leaves m_currentfilenumber unchanged.
            string sFile = m_files[m_currentfileindex].File;

            try
            {
                string readval = sFile.Substring(sFile.Length - 9, 5);
                int readvalint = int.Parse(readval);
                m_currentfilenumber = readvalint;
            }
            catch (Exception) { }

            // Try to get the file stream to return
            try
            {
                returnValue = new FileStream(sFile, FileMode.Open, access, FileShare.Read | FileShare.Write | FileShare.Delete);
            }
            catch (Exception)
            {
                ReBuildFileTimeReference();
                sFile = m_files[m_currentfileindex].File;
                try
                {
                    string readval = sFile.Substring(sFile.Length - 9, 5);
                    int readvalint = int.Parse(readval);
                    m_currentfilenumber = readvalint;
                }
                catch (Exception) { }
                returnValue = new FileStream(sFile, FileMode.Open, access, FileShare.ReadWrite);
            }

            return returnValue;
        }

        /// <summary>
        /// Clearing first makes the rebuilt list fully sorted again. The cursor keeps its number,
        /// so it may now point at a different file.
        /// </summary>
        private void ReBuildFileTimeReference()
        {
            m_files.Clear();
            BuildFileTimeReference(false);
        }

        /// <summary>
        /// Opens and closes each remaining file in turn until GetNextFile returns null, which
        /// leaves the cursor on the last listed file.
        /// </summary>
        public void MoveFileIndexToEnd()
        {
            FileStream thefile = null;
            do
            {
                if (thefile != null)
                {
                    thefile.Close();
                }
                thefile = GetNextFile(FileAccess.Read);
            } while (thefile != null);
        }

        public void MoveItemFileIndexToEnd(EItem _item)
        {
            FileStream thefile = null;
            do
            {
                if (thefile != null)
                {
                    thefile.Close();
                }
                thefile = GetNextItemFile(FileAccess.Read, _item, -1);
            } while (thefile != null);
        }

        public void ReCheckFileList()
        {
            BuildFileTimeReference(false);
        }

        /// <summary>
        /// Rescans before choosing, so new files on disk are listed; returns null when the
        /// directory holds no CSV files.
        /// </summary>
        public string GetCurrentFile()
        {
            BuildFileTimeReference(false);
            if (m_files.Count == 0)
                return null;
            else
            {
                lock (m_currentfileindexlock)
                {
                    if (m_currentfileindex >= m_files.Count)
                        m_currentfileindex = m_files.Count - 1;
                    if (m_currentfileindex < 0)
                        m_currentfileindex = 0;
                }
                string sFile = m_files[m_currentfileindex].File;

                return sFile;
            }
        }

        /// <summary>
        /// Advances through CheckForNextFile and opens the new current file for reading. Example:
        /// going from counter 41 to 43 sets FileMissing to true, and 41 to 42 clears it.
        /// </summary>
        public FileStream GetNextFile(FileAccess access)
        {
            FileStream returnValue = null;
            if (CheckForNextFile())
            {
                string sFilename = m_files[m_currentfileindex].File;
                try
                {
                    string readval = sFilename.Substring(sFilename.Length - 9, 5);
                    int readvalint = int.Parse(readval);
                    if (readvalint == m_currentfilenumber + 1)
                    {
                        FileMissing = false;
                    }
                    else
                    {
                        FileMissing = true;
                    }
                    m_currentfilenumber = readvalint;
                }
                catch (Exception) { }

                returnValue = new FileStream(sFilename,
                    FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            return returnValue;
        }

        /// <summary>
        /// Finds the speed-file directory whose last segment equals the item alias and opens the
        /// file at iIndex. Any error, including no matching directory, returns null.
        /// </summary>
        public FileStream GetNextItemFile(FileAccess access, EItem _Item, int iIndex)
        {
            try
            {
                FileStream returnValue = null;
                if (m_Speedfiles.Keys.Count == 0)
                    return null;

                string directory = m_Speedfiles.Keys.First(t => Path.GetFileName(t.ToString()) == _Item.Alias);
                if (m_Speedfiles[directory].Count() > iIndex)
                {
                    string sFilename = m_Speedfiles[directory][iIndex].File;

                    returnValue = new FileStream(sFilename,
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    m_currentitemfile = sFilename.ToString();
                    return returnValue;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Moves the cursor back to the first listed file.
        /// </summary>
        public void ResetToStart()
        {
            lock (m_currentfileindexlock)
            {
                m_currentfileindex = 0;
            }
        }

        /// <summary>
        /// Only for custom file names: compares the name the generator would give now with the
        /// current file's path without its extension, and returns true when they differ. With no
        /// files, GetCurrentFile gives null, so the result is true.
        /// </summary>
        internal bool CheckForOutDatedFileName()
        {
            if (FileNameGenerator.CustomFormat)
            {
                string sfilename = FileNameGenerator.GetFileName();
                if (string.IsNullOrEmpty(sfilename))
                    throw new ArgumentNullException("No value to build file name");

                string sCurrentFile = Path.ChangeExtension(GetCurrentFile(), null);
                if (sCurrentFile != sfilename)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
        #endregion
    }


}
