/*
 * Appends message records to a CSV archive and reads them back by index number, topic and
 * encoding, either by scanning lines or by seeking to byte offsets. Each record is written as a
 * CSV line followed by a line holding that line's character count as eight digits. The write
 * returns the byte offset just past both lines. The offset-based readers use those length lines to
 * hop backward one record at a time and count bytes while reading forward. They hand back a
 * ByteFileIndex that the next call takes as its start. ParseCSVLine turns a line into a
 * JsonViewContainer, and the instance state that the wrappers pass to the static methods is
 * ArchiveFilePath, which the constructor fills in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;

namespace JsonUtilities
{
    public class JsonArchiver
    {
        #region Private Members
        private static DateTime _start_date_ = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private string payload_string;
        #endregion

        /// <summary>
        /// Filter used by the readers: Both accepts any record, Encoded keeps only records whose
        /// second field is true, and Decoded keeps only those where it is false.
        /// </summary>
        public enum EncodeCase
        {
            Both,
            Encoded,
            Decoded
        }

        #region Public Properties
        public string ArchiveFilePath { get; set; }

        public JsonContainer FirstContainer { get; set; }

        public JsonContainer LastContainer { get; set; }
        #endregion

        /// <summary>
        /// The same name serves as the folder and as the file-name prefix. ArchiveFilePath must
        /// hold it before InitializeArchiveFile runs, because that method reads the property. For
        /// example, "log" ends up as log/Protobuf History Archive/log-yyyyMMddHHmmss.csv under the
        /// assembly's folder.
        /// </summary>
        public JsonArchiver(string file_name)
        {
            ArchiveFilePath = file_name;
            InitializeArchiveFile(file_name);
        }

        #region Private Methods
        /// <summary>
        /// Clamps a run so it ends at max. For example, max 10, length 5 and index 8 give 2, while
        /// index 3 gives the full 5.
        /// </summary>
        private static int GetCount(int max, int length, int index)
        {
            return index + length > max ?
                max - index : length;
        }

        /// <summary>
        /// Shows the date and time in local time, followed by the time of day of the value as
        /// given, labelled UTC.
        /// </summary>
        private static string FormatDateTime(DateTime time)
        {
            return string.Format(
                "{0} at {1} ({2} UTC)",
                time.ToLocalTime().ToString("yyyy-MM-dd"),
                time.ToLocalTime().ToString("HH:mm:ss.fff"),
                time.ToString("HH:mm:ss.fff"));
        }

        /// <summary>
        /// Replaces the characters from start up to end with value. For example, "abcdef", "XY", 1,
        /// 3 removes "bc" and gives "aXYdef". An out-of-range start or end makes the builder throw,
        /// and the source is then returned unchanged.
        /// </summary>
        private static string ParseStringBuild(string source, string value, int start, int end)
        {
            try
            {
                StringBuilder sb = new StringBuilder(source);
                sb.Remove(start, (end - start));
                sb.Insert(start, value);
                return sb.ToString();
            }
            catch (Exception) { return source; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Treats value as milliseconds since the Unix epoch in UTC. For example, 1500 gives one
        /// and a half seconds past it.
        /// </summary>
        public static DateTime ParsePayloadTimestamp(ulong value)
        {
            return _start_date_.AddMilliseconds(value);
        }

        #region Archive File Methods
        /// <summary>
        /// Uses local time to the second. Two calls with the same prefix in the same second
        /// therefore return the same name.
        /// </summary>
        public string CreateArchiveFileName(string prefix)
        {
            return string.Format(
                "{0}-{1}.csv", 
                prefix, 
                DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        /// <summary>
        /// Hold the byte values of carriage return and line feed, the first UTF-8 byte of each
        /// string.
        /// </summary>
        private static readonly int new_line_char_value1 = Encoding.UTF8.GetBytes("\r\n").FirstOrDefault();
        private static readonly int new_line_char_value2 = Encoding.UTF8.GetBytes("\n").FirstOrDefault();

        /// <summary>
        /// If file_path already names an existing file, it is returned untouched. Otherwise it is
        /// treated as a folder, resolved against the executing assembly's folder when relative, and
        /// the archive subfolder is created under it. The header is then written to the file, and
        /// the full file path is returned.
        /// </summary>
        public string CreateArchiveFile(string file_path, string file_name)
        {
            if (File.Exists(file_path))
                return file_path;
            
            if (!Path.IsPathRooted(file_path))
            {
                // CodeBase is a URI, so its escaped path is unescaped before the folder is taken
                // from it.
                file_path = Path.Combine(
                    Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path)),
                    file_path);
            }
            
            file_path = Path.Combine(file_path, "Protobuf History Archive");

            if (!Directory.Exists(file_path))
            {
                Directory.CreateDirectory(file_path);
            }
            file_path = Path.Combine(file_path, file_name);

            // Append mode creates the file when it is missing. The header line is the first thing
            // written to a new archive, and every reader skips or rejects it.
            using (var file_stream = new FileStream(file_path, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                using (var stream_writer = new StreamWriter(file_stream))
                {
                    stream_writer.WriteLine("Index, Encoded, Timestamp, Topic, JsonString");
                }
            }
            return file_path;
        }

        public void InitializeArchiveFile(string name)
        {
            ArchiveFilePath = CreateArchiveFile(ArchiveFilePath, CreateArchiveFileName(name));
        }

        /// <summary>
        /// Writes to ArchiveFilePath, so it depends on the constructor having set that path.
        /// </summary>
        public long WriteToArchive(ulong count, bool encoded, DateTime timestamp, string topic, string raw)
        {
            return WriteToArchive(ArchiveFilePath, count, encoded, timestamp, topic, raw);
        }

        /// <summary>
        /// Returns -1 for a null container without touching the file.
        /// </summary>
        public long WriteToArchive(string path, JsonViewContainer container)
        {
            if (container == null)
                return -1;

            return WriteToArchive(path, container.MessageCount, container.Encoded, container.Timestamp, container.TargetTopic, container.RawJson);
        }

        /// <summary>
        /// The timestamp is stored with DateTime.ToString, which uses the current culture.
        /// ParseCSVLine reads it back with DateTime.TryParse under the same culture.
        /// </summary>
        public long WriteToArchive(string path, ulong count, bool encoded, DateTime timestamp, string topic, string raw)
        {
            return WriteToArchive(
                path,
                count,
                encoded,
                timestamp.ToString(),
                topic,
                raw);
        } 

        /// <summary>
        /// Appends one record and returns the stream position after it, which is the byte offset
        /// where the next record will start, or -1 on any exception. Nothing quotes the fields, so
        /// topic must not contain a comma, while raw may contain commas because readers split into
        /// at most five fields.
        /// </summary>
        public long WriteToArchive(string path, ulong count, bool encoded, string timestamp, string topic, string raw)
        {
            try
            {
                using (var file_stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    using (var stream_writer = new StreamWriter(file_stream))
                    {
                        stream_writer.AutoFlush = true;
                        string line = string.Format("{0},{1},{2},{3},{4}", count, encoded, timestamp, topic, raw);
                        stream_writer.WriteLine(line);
                        // The length line always has eight digits and counts the characters of the
                        // record line. For example, a 40-character record gives "00000040", and
                        // the backward walks subtract that count plus the newline width to reach
                        // the record's start.
                        stream_writer.WriteLine(line.Count().ToString("D8"));
                        // With AutoFlush on, the base stream position already includes both lines.
                        // For example, a 40-character record starting at byte 100 with CRLF
                        // endings returns 152.
                        return stream_writer.BaseStream.Position;
                    }
                }
            }
            catch (Exception)
            {
            }
            return -1;
        }
        #endregion

        #region Single Archive Access Methods
        /// <summary>
        /// Linear scan returning the first record whose index equals message_count. It returns null
        /// for an empty path, a negative count, a missing file, no hit, or any exception.
        /// </summary>
        public static JsonViewContainer GetPayloadViewContainerByMessageCount(string path, int message_count)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || message_count < 0)
                {
                    return null;
                }
                if (File.Exists(path))
                {
                    using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var stream_reader = new StreamReader(file_stream))
                        {
                            // Reads past the header line before the loop starts.
                            string line = stream_reader.ReadLine();
                            while ((line = stream_reader.ReadLine()) != null)
                            {
                                string[] split = line.Split(new char[] {','}, 5);
                                // Length lines split into a single field, so this check drops them
                                // along with the header's neighbours.
                                if (split.Count() < 5)
                                    continue;

                                int val;
                                if (int.TryParse(split[0], out val) && val == message_count)
                                {
                                    return ParseCSVLine(split);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Scans forward, remembering the latest line that passes the encoding filter and the
        /// topic. At the first record with an index of at least message_count and a matching topic,
        /// it returns the remembered line. If nothing matched before that point, the remembered
        /// line is still the header, and ParseCSVLine turns it into null.
        /// </summary>
        public static JsonViewContainer GetPreviousPayloadByMessageCountOLD(string path, EncodeCase encode_case, int message_count, string topic)
        {
            if (string.IsNullOrEmpty(path) || message_count < 0)
            {
                return null;
            }
            if (File.Exists(path))
            {
                using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var stream_reader = new StreamReader(file_stream))
                    {
                        string line = stream_reader.ReadLine();
                        string result = line;
                        while ((line = stream_reader.ReadLine()) != null)
                        {
                            string[] split = line.Split(new char[] { ',' }, 5);
                            if (split.Count() < 5)
                                continue;

                            bool encoded, decoded;
                            switch (encode_case)
                            {
                                case EncodeCase.Encoded:
                                    if (!(bool.TryParse(split[1], out encoded) && encoded))
                                        continue;
                                    break;
                                case EncodeCase.Decoded:
                                    if (!(bool.TryParse(split[1], out decoded) && !decoded))
                                        continue;
                                    break;
                            }

                            int count;
                            if (int.TryParse(split[0], out count) && count >= message_count)
                            {
                                if (TopicMatch(split[3], topic))
                                {
                                    return ParseCSVLine(result);
                                }   
                            }
                            if (TopicMatch(split[3], topic))
                                result = line;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first record after the header whose index is greater than message_count and
        /// whose encoding and topic match. It returns null when none does.
        /// </summary>
        public static JsonViewContainer GetNextPayloadByMessageCountOLD(string path, EncodeCase encode_case, int message_count, string topic)
        {
            if (string.IsNullOrEmpty(path) || message_count < 0)
            {
                return null;
            }
            if (File.Exists(path))
            {
                using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var stream_reader = new StreamReader(file_stream))
                    {
                        string line = "";
                        // The loop body runs once, skipping only the header line.
                        for (int i = 0; i < 1; i++)
                        {
                            stream_reader.ReadLine();
                        }
                        line = stream_reader.ReadLine();
                        // The line after the skip is checked on its own, including its count.
                        if (line != null && JsonViewContainerMatch(line, encode_case, topic) &&
                            MessageCountNext(line.Split(new char[] { ',' }, 5), message_count))
                        {
                            return ParseCSVLine(line);
                        }

                        while ((line = stream_reader.ReadLine()) != null)
                        {
                            string[] split = line.Split(new char[] { ',' }, 5);
                            if (split.Count() < 5)
                                continue;

                            bool encoded, decoded;
                            switch (encode_case)
                            {
                                case EncodeCase.Encoded:
                                    if (!(bool.TryParse(split[1], out encoded) && encoded))
                                        continue;
                                    break;
                                case EncodeCase.Decoded:
                                    if (!(bool.TryParse(split[1], out decoded) && !decoded))
                                        continue;
                                    break;
                            }

                            int count;
                            if (int.TryParse(split[0], out count))
                            {
                                if (count <= message_count)
                                    continue;
                                if (TopicMatch(split[3], topic))
                                {
                                    return ParseCSVLine(split);
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps the last record in the file that passes the encoding filter and, when topic is
        /// non-empty, the topic check. The reader has run to the end, so ByteFileIndex is taken
        /// from the underlying stream position at that point.
        /// </summary>
        public static JsonViewContainer GetLastPayloadFromFileOLD(string path, EncodeCase encode_case, string topic)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null; 
            }
            if (File.Exists(path))
            {
                using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var stream_reader = new StreamReader(file_stream))
                    {
                        string line = stream_reader.ReadLine();
                        string result = line;
                        while ((line = stream_reader.ReadLine()) != null)
                        {
                            string[] split = line.Split(new char[] {','}, 5);
                            if (split.Count() < 5)
                                continue;

                            bool temp;
                            switch (encode_case)
                            {
                                case EncodeCase.Encoded:
                                    if (!(bool.TryParse(split[1], out temp) && temp))
                                        continue;
                                    break;
                                case EncodeCase.Decoded:
                                    if (!(bool.TryParse(split[1], out temp) && !temp))
                                        continue;
                                    break;
                            }

                            if (string.IsNullOrEmpty(topic))
                            {
                                result = line;
                                continue;
                            }
                            if (TopicMatch(split[3], topic))
                            {
                                result = line;
                            }
                        }
                        var container = ParseCSVLine(result);
                        if (container != null)
                            container.ByteFileIndex = stream_reader.BaseStream.Position;
                        return container;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns every line that parses as a record, in file order. Length lines and the header
        /// give null and are left out, and a missing file yields an empty list.
        /// </summary>
        public static List<JsonViewContainer> ReadPayloadFile(string path)
        {
            List<JsonViewContainer> containers = new List<JsonViewContainer>();
            if (File.Exists(path))
            {
                using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var stream_reader = new StreamReader(file_stream))
                    {
                        string line = stream_reader.ReadLine();
                        while ((line = stream_reader.ReadLine()) != null)
                        {
                            var container = ParseCSVLine(line);
                            if (container != null)
                            {
                                containers.Add(container);
                            }
                        }
                    }
                }
            }
            return containers;
        }

        /// <summary>
        /// Keys records by topic. Dictionary.Add throws ArgumentException when two records share a
        /// topic, so this only completes when each topic appears once.
        /// </summary>
        private static Dictionary<string, JsonViewContainer> GetPayloadFileDictionary(string path)
        {
            Dictionary<string, JsonViewContainer> containers = new Dictionary<string, JsonViewContainer>();
            if (File.Exists(path))
            {
                using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var stream_reader = new StreamReader(file_stream))
                    {
                        string line = stream_reader.ReadLine();
                        while ((line = stream_reader.ReadLine()) != null)
                        {
                            var container = ParseCSVLine(line);
                            if (container != null)
                            {
                                containers.Add(container.TargetTopic, container);
                            }
                        }
                    }
                }
            }
            return containers;
        }
        #endregion

        /// <summary>
        /// Decodes the bytes as UTF-8 and parses the result as a line.
        /// </summary>
        private static JsonViewContainer ParseCSVLine(byte[] line)
        {
            return ParseCSVLine(Encoding.UTF8.GetString(line));
        }

        /// <summary>
        /// Splits into at most five fields, so any commas inside the JSON stay in the last field.
        /// </summary>
        private static JsonViewContainer ParseCSVLine(string line)
        {
            return ParseCSVLine(line.Split(new char[] { ',' }, 5));
        }

        private static JsonViewContainer ParseCSVLine(string[] split)
        {
            return ParseCSVLine(split, 0);
        }

        /// <summary>
        /// Needs all five fields in order: index as ulong, Encoded as "True" or "False", a
        /// parseable timestamp, the topic and the raw text. Any field that fails parsing makes the
        /// whole line give null, which is how header and length lines are rejected. For example,
        /// "7,False,&lt;time&gt;,t1,{"a":1,"b":2}" gives index 7 and raw {"a":1,"b":2}.
        /// </summary>
        private static JsonViewContainer ParseCSVLine(string[] split, long byte_index)
        {
            if (split == null || split.Count() < 5 || (split[0] == "Index" && split[1] == "Encoded"))
                return null;

            JsonViewContainer container = new JsonViewContainer
            {
                ByteFileIndex = byte_index
            };
            ulong msg_count;
            if (ulong.TryParse(split[0], out msg_count))
            {
                container.MessageCount = msg_count;
            }
            else
            {
                return null;
            }

            bool encoded;
            if (bool.TryParse(split[1], out encoded))
            {
                container.Encoded = encoded;
            }
            else
            {
                return null;
            }

            DateTime timestamp;
            if (DateTime.TryParse(split[2], out timestamp))
            {
                container.Timestamp = timestamp;
            }
            else
            {
                return null;
            }

            if (split.Count() > 3)
            {
                container.TargetTopic = split[3];
            }
            else
            {
                return null;
            }

            if (container != null)
            {
                try
                {
                    container.RawJson = split[4];
                    container.PayloadString = split[4];
                }
                catch (Exception)
                {
                    container.PayloadString = split[4];
                }  
            }

            return container;
        }

        /// <summary>
        /// Width of the terminator that WriteLine adds, since StreamWriter defaults to
        /// Environment.NewLine. Every offset step assumes the file was written with the same width.
        /// </summary>
        private static readonly int _new_line_count = Environment.NewLine.Count();
        /// <summary>
        /// Lines of this many characters or fewer are not treated as records by the forward reader.
        /// This excludes the eight-character length lines.
        /// </summary>
        private static readonly int _minimum_csv_length = 24;

        /// <summary>
        /// Same backward walk as GetPreviousPayloadByIndexCount, but it returns the offset of the
        /// matching record's length line instead of the record. It returns -1 when the path is
        /// missing or the walk goes below zero.
        /// </summary>
        private static long GetPreviousPayloadIndexCount(string path, EncodeCase encode_case, long byte_index, string topic)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return -1;

            using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var stream_reader = new StreamReader(file_stream))
                {
                    long last_index = byte_index;
                    int line_length = 0;
                    while (last_index >= 0)
                    {
                        string count_check_line = ReadLineAtPosition(stream_reader, last_index);
                        if (int.TryParse(count_check_line, out line_length))
                        {
                            last_index -= (line_length + _new_line_count);
                            count_check_line = ReadLineAtPosition(stream_reader, last_index);
                            last_index -= (8 + _new_line_count);
                            count_check_line = ReadLineAtPosition(stream_reader, last_index);

                            if (int.TryParse(count_check_line, out line_length))
                            {
                                last_index -= (line_length + _new_line_count);
                                count_check_line = ReadLineAtPosition(stream_reader, last_index);
                            }
                        }

                        if (!string.IsNullOrEmpty(count_check_line))
                        {
                            string[] split = count_check_line.Split(new char[] { ',' }, 5);
                            if (JsonViewContainerMatch(split, encode_case, topic))
                            {
                                last_index += (line_length + _new_line_count);
                                return last_index;
                            }
                            // A record reached by the jumps that does not match: restart from its own length line,
                            // so the next jumps land on the record just above it and none is skipped.
                            if (line_length > 0)
                            {
                                last_index += (line_length + _new_line_count);
                                continue;
                            }
                        }
                        last_index -= (8 + _new_line_count);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Instance form that searches ArchiveFilePath.
        /// </summary>
        public JsonViewContainer GetPreviousPayloadByIndexCount(EncodeCase encode_case, long byte_index, string topic)
        {
            return GetPreviousPayloadByIndexCount(ArchiveFilePath, encode_case, byte_index, topic);
        }

        /// <summary>
        /// Walks backward from byte_index, which should sit at the start of a length line or at end
        /// of file. It returns the nearest earlier record that matches, with ByteFileIndex set to
        /// the start of that record's length line. For example, with CRLF endings and byte_index
        /// 142 holding "00000040", the walk goes to 100 (record k), then to 90 (the previous length
        /// line), and then to the previous record's start. It returns null if it passes offset zero
        /// without a match.
        /// </summary>
        public static JsonViewContainer GetPreviousPayloadByIndexCount(string path, EncodeCase encode_case, long byte_index, string topic)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (!File.Exists(path))
            {
                return null;
            }

            using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var stream_reader = new StreamReader(file_stream))
                {
                    long last_index = byte_index;
                    int line_length = 0;
                    while (last_index >= 0)
                    {
                        string count_check_line = ReadLineAtPosition(stream_reader, last_index);
                        // A failed TryParse sets line_length to zero. The jumps only happen when
                        // the current position really holds a length line.
                        if (int.TryParse(count_check_line, out line_length))
                        {
                            last_index -= (line_length + _new_line_count);
                            count_check_line = ReadLineAtPosition(stream_reader, last_index);
                            last_index -= (8 + _new_line_count);
                            count_check_line = ReadLineAtPosition(stream_reader, last_index);

                            if (int.TryParse(count_check_line, out line_length))
                            {
                                last_index -= (line_length + _new_line_count);
                                count_check_line = ReadLineAtPosition(stream_reader, last_index);
                            }
                        }

                        // When the position held no length line, such as end of file or inside the
                        // header, line_length is zero. The code falls through and steps back one
                        // length-line width, 8 plus the newline, and tries again.
                        if (!string.IsNullOrEmpty(count_check_line))
                        {
                            string[] split = count_check_line.Split(new char[] { ',' }, 5);
                            if (JsonViewContainerMatch(split, encode_case, topic))
                            {
                                // Moves from the record's start to the start of its own length
                                // line, the same kind of offset GetNextPayloadByIndexCount hands
                                // out.
                                last_index += (line_length + _new_line_count);
                                return ParseCSVLine(split, last_index);
                            }
                            // A record reached by the jumps that does not match: restart from its own length line,
                            // so the next jumps land on the record just above it and none is skipped.
                            if (line_length > 0)
                            {
                                last_index += (line_length + _new_line_count);
                                continue;
                            }
                        }
                        last_index -= (8 + _new_line_count);
                    }
                }
            }

            return null;
        }

        public static JsonViewContainer GetPreviousPayloadByByteIndexOLD(
            string path, 
            EncodeCase encode_case, 
            long byte_index, string topic, 
            int message_count)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (!File.Exists(path))
            {
                return null;
            }

            using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var stream_reader = new StreamReader(file_stream))
                {
                    long last_index = byte_index;
                    long file_length = stream_reader.BaseStream.Length;
                    stream_reader.DiscardBufferedData();
                    List<byte> result = new List<byte>();
                    byte val = 0;
                    file_stream.Position = last_index;
                    while ((val = (byte)file_stream.ReadByte()) != '\n'
                        && val > 0)
                    {
                        result.Insert(0, Convert.ToByte(val));
                        last_index -= 1;
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Instance form that searches ArchiveFilePath.
        /// </summary>
        public JsonViewContainer GetNextPayloadByIndexCount(EncodeCase encode_case, long byte_index, string topic)
        {
            return GetNextPayloadByIndexCount(ArchiveFilePath, encode_case, byte_index, topic);
        }

        /// <summary>
        /// Reads forward from byte_index, stepping over length lines and lines too short to be
        /// records. It returns the first record matching encoding and topic, with ByteFileIndex set
        /// just past its line, at the start of its length line. That offset can be passed straight
        /// to the next call or to the backward walk.
        /// </summary>
        public static JsonViewContainer GetNextPayloadByIndexCount(string path, EncodeCase encode_case, long byte_index, string topic)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (!File.Exists(path))
            {
                return null;
            }

            using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var stream_reader = new StreamReader(file_stream))
                {
                    long next_index = byte_index;
                    stream_reader.BaseStream.Position = next_index;
                    stream_reader.DiscardBufferedData();
                    var file_max = stream_reader.BaseStream.Length;
                    while (next_index < file_max)
                    {
                        string count_check_line = stream_reader.ReadLine();
                        // Keeps next_index in step by adding the bytes read plus the newline
                        // width, since the reader's buffering hides its true position.
                        next_index += count_check_line == null ? 0 : Encoding.UTF8.GetByteCount(count_check_line) + _new_line_count;
                        int temp;
                        // A length line is consumed, and the line after it is taken as the
                        // candidate record.
                        if (int.TryParse(count_check_line, out temp))
                        {
                            count_check_line = stream_reader.ReadLine();
                            next_index += count_check_line == null ? 0 : Encoding.UTF8.GetByteCount(count_check_line) + _new_line_count;
                        }
                        if (!string.IsNullOrEmpty(count_check_line) && 
                            count_check_line.Count() > _minimum_csv_length)
                        {
                            var csv_line = ParseCSVLine(count_check_line);
                            if (csv_line != null && 
                                JsonViewContainerMatch(csv_line, encode_case, topic))
                            {
                                csv_line.ByteFileIndex = next_index;
                                return csv_line;
                            }
                        }
                    }
                    
                    // When nothing matches, it returns an empty container instead of null. Its
                    // ByteFileIndex marks where reading stopped, and its other properties keep
                    // their defaults.
                    return new JsonViewContainer { ByteFileIndex = next_index };
                }
            }
        }

        /// <summary>
        /// Returns null for an empty path or missing file. Otherwise it returns whatever the
        /// forward read yields, including the empty container when no record matches there.
        /// </summary>
        public static JsonViewContainer GetLastPayloadFromFile(string path, EncodeCase encode_case, string topic)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            using (var file_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var stream_reader = new StreamReader(file_stream))
                {
					// Finds where the last matching record ends by walking backward from end of
					// file, then reads forward from there. If the backward search fails, reading
					// starts from the beginning of the file.
					return GetNextPayloadByIndexCount(
						path,
						encode_case,
						Math.Max(0L, GetPreviousPayloadIndexCount(path, encode_case, stream_reader.BaseStream.Length, topic)),
						topic);
                }
            }
        }

        private static string GetPreviousMessage(FileStream stream, StreamReader reader, long position)
		{
			if (position < 0)
				return null;

			string result = "";
			reader.BaseStream.Position = position--;
			reader.DiscardBufferedData();
			string temp = reader.ReadLine();
			position -= temp.Length;
			temp = reader.ReadLine();
			position -= temp.Length;
			int count_check;
			if (!string.IsNullOrEmpty(temp) && int.TryParse(temp, out count_check))
			{
				position -= count_check;
				position -= 1;
				reader.BaseStream.Position = position + 8;
				reader.DiscardBufferedData();
				return reader.ReadLine();
			}

			int read_byte = -1;
			result = temp;
			while ((read_byte = stream.ReadByte()) > -1
				&& read_byte != new_line_char_value1
				&& read_byte != new_line_char_value2)
			{
				result += IntToString(read_byte);
				position--;
				reader.BaseStream.Position = position;
			}

			return null;
		}

        /// <summary>
        /// Compares an already parsed container's encoding flag and topic against the filter.
        /// </summary>
        private static bool JsonViewContainerMatch(JsonViewContainer container, EncodeCase encode_case, string topic)
        {
            return JsonViewContainerMatch(encode_case, container.Encoded, topic, container.TargetTopic);
        }

        /// <summary>
        /// Accepts a raw line only when it has all five fields, its second field parses as a bool
        /// that passes the filter, and its fourth field matches the topic.
        /// </summary>
        private static bool JsonViewContainerMatch(string line, EncodeCase encode_case, string topic)
        {
            string[] split = line.Split(new char[] {','}, 5);
            return split.Count() > 4 &&
                EncodeMatch(encode_case, split[1]) &&
                TopicMatch(split, topic);
        }

        private static bool JsonViewContainerMatch(string[] line, EncodeCase encode_case, string topic)
        {
            return line.Count() > 4 &&
                EncodeMatch(encode_case, line[1]) &&
                TopicMatch(line, topic);
        }

        private static bool JsonViewContainerMatch(EncodeCase encode_case, bool encode, string topic, string container_topic)
        {
            return EncodeMatch(encode_case, encode) &&
                TopicMatch(container_topic, topic);
        }

        private static bool CompleteCasingAndTopicMatch(string line, EncodeCase encode_case, string topic)
        {
            return CompleteCasingAndTopicMatch(line.Split(new char[] {','}, 5), encode_case, topic);
        }

        /// <summary>
        /// Same test as JsonViewContainerMatch on a split line, written against the topic field
        /// directly.
        /// </summary>
        private static bool CompleteCasingAndTopicMatch(string[] split, EncodeCase encode_case, string topic)
        {
            return split.Count() > 4 &&
                EncodeMatch(encode_case, split[1]) &&
                TopicMatch(split[3], topic);
        }

        /// <summary>
        /// Text that does not parse as a bool never matches, even for Both.
        /// </summary>
        private static bool EncodeMatch(EncodeCase encode_case, string encode_line)
        {
            bool encode;
            return bool.TryParse(encode_line, out encode) && EncodeMatch(encode_case, encode);
        }

        private static bool EncodeMatch(EncodeCase encode_case, bool encode)
        {
            switch (encode_case)
            {
                case EncodeCase.Encoded:
                    if (!encode)
                        return false;
                    break;
                case EncodeCase.Decoded:
                    if (encode)
                        return false;
                    break;
            }

            return true;
        }

        private static bool UnsplitTopicMatch(string line, string topic2)
        {
            return TopicMatch(line.Split(new char[] { ',' }, 5), topic2);
        }

        private static bool TopicMatch(string[] split, string topic2)
        {
            return split.Count() > 4 && TopicMatch(split[3], topic2);
        }

		/// <summary>
		/// Matches when either topic contains the other. For example, "sensor/temp" and "temp"
		/// match. An empty topic on either side matches everything, and a null argument throws from
		/// Contains.
		/// </summary>
		public static bool TopicMatch(string topic1, string topic2)
        {
            return topic1.Contains(topic2) || topic2.Contains(topic1);
        }

        /// <summary>
        /// Parses the first field as an int, so a blank or non-numeric index never matches.
        /// </summary>
        private static bool MessageCountMatch(string[] split, int count)
        {
            int key;
            return int.TryParse(split[0], out key) &&
                key == count;
        }

        /// <summary>
        /// True only for records whose index is strictly greater than count.
        /// </summary>
        private static bool MessageCountNext(string[] split, int count)
        {
            int key;
            return int.TryParse(split[0], out key) && key > count;
        }

        /// <summary>
        /// Requires all five fields before comparing, so length lines and short lines never count
        /// as earlier records.
        /// </summary>
        private static bool MessageCountPrevious(string line, int count)
        {
            string[] split = line.Split(new char[] {','}, 5);
            int key;
            return split.Count() > 4 &&
                int.TryParse(split[0], out key) && key < count;
        }

        private static bool MessageCountPrevious(string[] split, int count)
        {
            int key;
            return int.TryParse(split[0], out key) && key < count;
        }

        private static string ReverseString(string line)
        {
            char[] charArray = line.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Turns a single byte into text through UTF-8, so it is only meaningful for single-byte
        /// characters.
        /// </summary>
        private static string IntToString(int value)
        {
            return Encoding.UTF8.GetString(new byte[1] { (byte)value });
        }

        /// <summary>
        /// Seeks the base stream and drops the reader's buffer so the next ReadLine starts exactly
        /// at position. Without DiscardBufferedData it would return text buffered from the previous
        /// position.
        /// </summary>
        private static string ReadLineAtPosition(StreamReader reader, long position)
        {
            reader.BaseStream.Position = position;
            reader.DiscardBufferedData();
            return reader.ReadLine();
        }
        #endregion
    }
}
