/*
 * Static helpers that turn a file path, a CSV stream or a list of path-tagged items into an
 * XDocument, plus string and type utilities and a console logger. OpenDocument chooses between the
 * CSV loader and XDocument.Load by extension. The CSV and item loaders catch their own exceptions,
 * hand them to WriteLog and return null. Each WriteLog overload ends in the string overload, which
 * prints only when LogPath is non-empty; LogPath is built once from AssemblyDirectory when the
 * type initialises. IncrementString and ReplaceLastOccurrence are extension methods on string.
 */
using CsvClassLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Resources.UserControls
{
    internal static class Functions
    {
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so it is parsed and unescaped before the directory is
                // taken; a space in a folder name appears as %20 in the URI path and
                // UnescapeDataString restores it.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
        /// <summary>
        /// Returns null for an empty or missing path. Only a ".csv" extension, in any case, takes the
        /// CSV route; every other file is parsed as XML.
        /// </summary>
        public static XDocument OpenDocument(string path)
        {
            // The CSV route logs its failures and returns null, but an unreadable or malformed XML
            // file makes XDocument.Load throw to the caller.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            else if (string.Equals(Path.GetExtension(path), ".csv", StringComparison.OrdinalIgnoreCase))
            {
                return LoadFromCsv(path);
            }
            else return XDocument.Load(path);
        }

        public static XDocument LoadFromCsv(string path)
        {
            try
            {
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing. If File.Open throws, the log line is tagged with the caller name
                // "LoadFromCsv".
                return LoadFromCsv(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }

            return null;
        }
        public static XDocument LoadFromCsv(Stream stream)
        {
            try
            {
                List<string> lines = new List<string>();

                // Disposing the StreamReader also disposes the stream passed in, so a caller can't
                // reuse it afterwards.
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    string line;

                    while ((line = streamReader.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }

                // An empty stream gives no lines and falls through to null without calling the
                // generator.
                if (lines.Any()) {
                    return CsvClassLibrary.GenerateXML.GenerateXDocument(lines);
                }

            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }

            return null;
        }
        /// <summary>
        /// Builds a Root element holding nested Branch elements, with Item elements under them.
        /// Each Path segment reuses a matching Branch under the current parent or adds one, so
        /// "A-&gt;B" and "A-&gt;C" share one Branch A that holds Branches B and C. An empty list
        /// gives an empty Root. A null list or an invalid attribute name throws inside the try, is
        /// logged, and yields null.
        /// </summary>
        public static XDocument LoadFromItemXML(List<ItemXML> list)
        {
            try
            {
                XDocument itemXmlOutput = new XDocument();

                XElement branch = new XElement("Root");

                foreach (var item in list)
                {
                    var parent = branch;

                    // StringSplitOptions.None keeps empty segments, so "A->->B" creates a Branch
                    // with an empty Name between A and B.
                    var nodes = item.Path.Split(new string[] { "->" }, StringSplitOptions.None);

                    foreach (var node in nodes)
                    {
                        var child = new XElement("Branch");
                        child.SetAttributeValue("Name", node);

                        // Only direct children of the current parent are searched, so the same
                        // name at different depths makes separate branches.
                        var existing = parent.Elements("Branch").FirstOrDefault(e => (string)e.Attribute("Name") == node);

                        if (existing != null)
                        {
                            parent = existing;
                        }
                        else
                        {
                            parent.Add(child);
                            parent = child;
                        }
                    }

                    var element = new XElement("Item");

                    foreach (var attribute in item.Attributes)
                    {
                        element.SetAttributeValue(attribute.Key, attribute.Value);
                    }
                    parent.Add(element);
                }

                itemXmlOutput.Add(branch);

                return itemXmlOutput;
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
            return null;
        }

        public static void WriteLog(Exception exception)
        {
            // Frame 0 is this method, so frame 1 names the method that called WriteLog(Exception),
            // for example LoadFromCsv.
            string caller = new StackTrace().GetFrame(1).GetMethod().Name;

            WriteLog("{0}: {1}", caller, exception.Message);
        }
        public static void WriteLog(string format, params object[] array)
        {
            // A format call with no arguments is dropped silently. A lone message string binds to
            // the string overload instead and still prints.
            if (string.IsNullOrEmpty(format) || array.Count() < 1)
            {
                return;
            }

            WriteLog(string.Format(format, array));
        }
        public static void WriteLog(string message)
        {
            try
            {
                // LogPath only gates output. The message goes to the console, prefixed with
                // DateTime.Now and " | ".
                if (string.IsNullOrEmpty(LogPath))
                {
                    return;
                }

                string logMessage = string.Format("{0} | {1}", DateTime.Now.ToString(), message);

                Console.WriteLine(logMessage);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WriteLog: " + ex.Message);
            }
        }
        public static string ReplaceLastOccurrence(this string source, string find, string replace)
        {
            // LastIndexOf(string) compares with the current culture. For example, "a.b.c" with "."
            // and "_" gives "a.b_c", and no match returns the source unchanged.
            int place = source.LastIndexOf(find);

            if (place == -1)
                return source;

            return source.Remove(place, find.Length).Insert(place, replace);
        }

        /// <summary>
        /// The loop always breaks on its first pass, so only the last character picks the branch, and a
        /// one-character name comes back unchanged. "report" gives "report-00001". "report-3" gives
        /// "report-4". "report-9" gives "report-10", as the trailing digits are incremented together.
        /// "123" gives "123-1".
        /// </summary>
        public static string IncrementString(this string file_name, int startPoint = 1, uint padding = 5)
        {
            int padding_num = startPoint;

            // The loop stops before index 0, so an empty name skips it and comes back as "".
            for (int i = file_name.Length - 1; i > 0; i--)
            {
                int file_ending;

                if (int.TryParse(file_name[i].ToString(), out file_ending) && file_name.Contains("-"))
                {
                    padding_num = file_ending;

                    int start = i;
                    // Walks back over the whole run of digits so that carrying works: "report-99"
                    // gives "report-100", and the D format keeps at least the original width. A
                    // run too long for long makes long.Parse throw, and this method doesn't catch
                    // it.
                    while (start > 0 && file_name[start - 1] >= '0' && file_name[start - 1] <= '9')
                        start--;
                    string digits = file_name.Substring(start, i - start + 1);
                    long next = long.Parse(digits) + 1;
                    file_name = file_name.Substring(0, start) + next.ToString(string.Format("D{0}", digits.Length));

                    break;
                }
                else if (int.TryParse(file_name.Split('-').Last(), out file_ending))
                {
                    var temp = file_name.Split('-');
                    var sb = new StringBuilder(temp.First());

                    sb.Append(string.Format("-{0}", startPoint));

                    file_name = sb.ToString();
                    break;
                }

                // padding_num still equals startPoint here, so "a5" gives "a5-00001" with the
                // default padding. Because i is the last index, the Remove call drops nothing and
                // the suffix is appended.
                string padding_append = string.Format("-{0}", padding_num.ToString(string.Format("D{0}", padding)));

                var stringbuilder = new StringBuilder(file_name);
                stringbuilder.Remove(i + 1, file_name.Length - (i + 1));
                stringbuilder.Insert(i + 1, padding_append);

                file_name = stringbuilder.ToString();

                break;
            }

            return file_name;
        }

        public static string SystemTypeDescriptions(Type type)
        {
            // The guarded Type patterns don't match null, so a null type falls to default, where
            // type.Name throws NullReferenceException. A type not listed returns its short Name,
            // for example "Guid".
            switch (type)
            {
                case Type _ when type == typeof(bool): return "(True or False)";
                case Type _ when type == typeof(byte): return "Unsigned 8-bit integer from 0 to 255.";
                case Type _ when type == typeof(char): return "Unicode 16-bit character from U+0000 to U+ffff";
                case Type _ when type == typeof(DateTime): return "An instant in time, typically expressed as a date and time of day.";
                case Type _ when type == typeof(decimal): return "Represents a decimal number.";
                case Type _ when type == typeof(double): return "Represents a double-precision floating - point number.";
                case Type _ when type == typeof(short): return "Signed 16-bit integer from -32,768 to 32,767.";
                case Type _ when type == typeof(int): return "Signed 32-bit integer from -2,147,483,648 to 2,147,483,647.";
                case Type _ when type == typeof(long): return "Signed 64-bit integer from –9,223,372,036,854,775,808 to 9,223,372,036,854,775,807.";
                case Type _ when type == typeof(object): return "Assign values of any type";
                case Type _ when type == typeof(sbyte): return "Signed 8-bit integer from -128 to 127.";
                case Type _ when type == typeof(float): return "Single-precision floating - point number.";
                case Type _ when type == typeof(string): return "(Text)";
                case Type _ when type == typeof(ushort): return "Unsigned 16-bit integer from 0 to 65,535.";
                case Type _ when type == typeof(uint): return "Unsigned 32-bit integer from 0 to 4,294,967,295.";
                case Type _ when type == typeof(ulong): return "Unsigned 64-bit integer from 0 to 18,446,744,073,709,551,615.";
                default: return type.Name;
            }
        }

        public static object DefaultDataTypeValues(Type type)
        {
            // Most numeric types get a boxed int 0 rather than a value of the requested type, so
            // unboxing the result as long throws InvalidCastException. bool gives true, string
            // gives "String", and a type not listed gives its Name.
            switch (type)
            {
                case Type _ when type == typeof(bool): return true;
                case Type _ when type == typeof(int): return default(int);
                case Type _ when type == typeof(byte): return default(int);
                case Type _ when type == typeof(char): return char.MaxValue;
                case Type _ when type == typeof(DateTime): return DateTime.MinValue;
                case Type _ when type == typeof(decimal): return default(int);
                case Type _ when type == typeof(double): return default(int);
                case Type _ when type == typeof(short): return default(int);
                case Type _ when type == typeof(long): return default(int);
                case Type _ when type == typeof(object): return new object();
                case Type _ when type == typeof(sbyte): return sbyte.MinValue;
                case Type _ when type == typeof(float): return float.MaxValue;
                case Type _ when type == typeof(string): return "String";
                case Type _ when type == typeof(ushort): return default(int);
                case Type _ when type == typeof(uint): return default(int);
                case Type _ when type == typeof(ulong): return default(int);
                default:
                    return type.Name;
            }
        }
        public static object DefaultDataTypeValues(string type)
        {
            // Type.GetType needs a name it can resolve, such as "System.Int32". An unresolved name
            // returns null, which then throws in the default branch.
            return DefaultDataTypeValues(Type.GetType(type));
        }

        public static LogLevel LoggingLevel { get; set; } = LogLevel.Medium;
        public static LogFilter LoggingFilter { get; set; } = LogFilter.Any;

        /// <summary>
        /// Static initialisers run in text order, so this field is set before LogPath reads it.
        /// </summary>
        private static string _log_directory = "OPC Expert Cache Server/XmlTreeView.log";

        /// <summary>
        /// Computed once, when the type initialises, by joining AssemblyDirectory and the relative
        /// path with a backslash.
        /// </summary>
        private static string LogPath
        {
            get;
        } = AssemblyDirectory + "\\" + _log_directory;
        private static string BreakLine
        {
            get;
        } = new string('-', 120);
    }
}
