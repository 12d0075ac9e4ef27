/*
 * Keeps a numbered sequence of message records, either as JsonViewContainer objects in MemoryCache
 * or, when UseMemoryCache is false, as comma-separated lines in .csv files under Directory. On
 * disk each line holds index, encoded flag (1 or 0), type, topic and the JSON text, and
 * FindFileByIndex maps an index to the file for its block of 1000 indexes. WriteToArchive and
 * Write advance Count and append records. Read and ReadNext scan a block file forward, while
 * ReadPrevious and ReadPreviousContainer scan it backward from its end, each filtering by topic,
 * encoded flag and type. In memory mode the container lookups switch to the InMemory methods,
 * which filter through MatchContainers.
 */
using Org.Eclipse.Tahu.Protobuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Resources.Modals
{
    public class JsonArchive
    {
        /// <summary>
        /// Directory where Archive Root is located
        /// </summary>
        public string Directory { get; private set; }
        /// <summary>
        /// Archive Record Count
        /// </summary>
        public long Count
        {
            // Count is the highest index written so far. Initialize seeds it from the last line on
            // disk, and memory-mode writes set it to the list size.
            get { return m_count; }
            private set { m_count = value; }
        }   long m_count = 0;
        /// <summary>
        /// My Memory Cache
        /// </summary>
        public List<JsonTreeViewer.JsonViewContainer> MemoryCache { get; set; } = new List<JsonTreeViewer.JsonViewContainer>();
        /// <summary>
        /// UseMemoryCache if true, otherwise use Files
        /// </summary>
        public bool UseMemoryCache { get; set; } = true;
        /// <summary>
        /// My Archive Files List
        /// </summary>
        public List<string> Files { get; private set; } = new List<string>();
        /// <summary>
        /// Archive Current Index of Cursor
        /// </summary>
        public long Index { get; set; } = -1;
        /// <summary>
        /// Json Archive
        /// </summary>
        /// <param name="directory"></param>
        public JsonArchive(string directory)
        {
            // Directory has to be set before Initialize, because Initialize reads or creates that
            // folder.
            Directory = directory;
            Initialize();
        }
        private void Initialize()
        {
            // In memory mode nothing on disk is read or created, and Count stays 0 until the first
            // write.
            if (UseMemoryCache)
            {
                return;
            }
            if (System.IO.Directory.Exists(Directory))
            {
                DirectoryInfo dir = new DirectoryInfo(Directory);
                // Files are taken in name order, and only those whose extension is exactly ".csv"
                // are kept; this comparison is case-sensitive.
                List<FileInfo> files = dir.GetFiles().OrderBy(i => i.Name).ToList();
                for (int i = 0; i < files.Count(); i++)
                {
                    FileInfo fi = files[i];
                    if (System.IO.Path.GetExtension(fi.FullName) == ".csv")
                    {
                        Files.Add(fi.FullName);
                    }
                }
                Files = Files.OrderBy(i => i).ToList();
                // Count is recovered from the last line of the newest file. For a last line
                // "2345,1,Json,t,{...}", the first field gives Count 2345. If that field does not
                // parse, Count keeps its value of 0.
                string f = Files.LastOrDefault();
                if (f != null)
                {
                    string lastLine = ReadLastLine(f);
                    // Only the first field is used here, so four parts are enough, and commas
                    // later in the line do not matter.
                    string[] splits = lastLine.Split(new char[] { ',' }, 4);
                    if (long.TryParse(splits[0], out long result))
                    {
                        Count = result;
                    }

                }
            }
            else
            {
                // Creating the folder here lets Write open block files in Append mode without
                // checking that the folder exists.
                System.IO.Directory.CreateDirectory(Directory);
            }
        }
        private string FindFileByIndex(long index)
        {
            // Each block file covers 1000 indexes. Index 2345 gives block 2, so the third entry of
            // Files is used if there is one. Otherwise a path is built from block*1000 in
            // four-digit form, such as "2000.csv", or "0000.csv" for indexes 0 to 999.
            int result = ((int)index) / 1000;
            if (Files.Any())
            {
                // A negative index means "latest" and picks the last listed file. With no files
                // listed, -1 still gives block 0, because integer division truncates toward zero.
                if (index < 0)
                {
                    return Files.LastOrDefault();
                }
                // Files[result] relies on Files listing one file per block, in order from block 0.
                // Files is filled only by Initialize, so a block file created later by Write is
                // reached through the built path below.
                if (Files.Count > result)
                {
                    return Files[result];
                }
            }
            return System.IO.Path.Combine(Directory, $"{string.Format("{0:D4}.csv",result*1000)}");
        }
        private JsonTreeViewer.JsonViewContainer ParseLineToContainer(string line)
        {
            // Record layout: [0] index, [1] encoded flag, [2] type, [3] topic, [4] JSON. The limit
            // of five parts keeps any commas inside the JSON in the last field.
            string[] splits = line.Split(new char[] { ',' }, 5);
            // For Protobuf records the stored JSON is parsed back into a Tahu Payload. Any other
            // type keeps the raw JSON text. A flag of "1" marks the record as encoded.
            if (splits[2] == "Protobuf")
            {
                Payload payload = Payload.Parser.ParseJson(splits[4]);
                return new JsonTreeViewer.JsonViewContainer(payload, splits[3], splits[1] == "1", long.Parse(splits[0]));
            }
            else return new JsonTreeViewer.JsonViewContainer(splits[4], splits[3], splits[1] == "1", long.Parse(splits[0]));
        }
        /// <summary>
        /// Writes input to my archive
        /// </summary>
        /// <param name="container"></param>
        /// <returns>Index of json in archive</returns>
        public long WriteToArchive(JsonTreeViewer.JsonViewContainer container)
        {
            // In memory mode the returned value is the new list size, which also becomes Count, so
            // the first container added returns 1.
            if (UseMemoryCache)
            {
                MemoryCache.Add(container);
                m_count = MemoryCache.Count;
                return m_count;
            }
            else if (container.IsProtobuf)
            {
                // The Payload is stored through its ToString. For a Google.Protobuf message this
                // is its JSON form, which ParseJson reads back when the record is loaded.
                return Write(container.Encoded, "Protobuf", container.TargetTopic, container.Payload.ToString());
            }
            else return Write(container.Encoded, "Json", container.TargetTopic, container.RawJson);
        }
        /// <summary>
        /// Write my input to my archive
        /// </summary>
        /// <param name="encode">true if payload is encoded</param>
        /// <param name="type"></param>
        /// <param name="topic"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public long Write(bool encode, string type, string topic, string json)
        {
            // Count is raised before the write, so an empty archive starts at index 1. With Count
            // at 41, the line is written as 42 and 42 is returned.
            long index = ++Count;
            Write(index, encode, type, topic, json);
            return Count;
        }
        /// <summary>
        /// Write at a specific index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="encode"></param>
        /// <param name="type"></param>
        /// <param name="topic"></param>
        /// <param name="json"></param>
        public void Write(long index, bool encode, string type, string topic, string json)
        {
            // Append mode creates the block file if it is missing. FileShare.Read lets readers
            // open the file while the line is written.
            string filepath = FindFileByIndex(index);
            using (FileStream stream = new FileStream(filepath, FileMode.Append, FileAccess.Write, FileShare.Read))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                // Fields are joined without quoting, so only the last field, json, may hold
                // commas. A comma in type or topic would shift the fields that every reader splits
                // out.
                writer.WriteLine("{0},{1},{2},{3},{4}", index, encode ? 1 : 0, type, topic, json);
            }
        }

        /// <summary>
        /// Locates and lists out the archived object to specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="line"></param>
        /// <returns>true if line not empty</returns>
        public bool TryRead(long index, out string line)
        {
            line = Read(index);
            // Both null (no such line) and an empty line count as failure.
            return !string.IsNullOrEmpty(line);
        }
        /// <summary>
        /// Read my archive at specified index, null if index does not exist, -1 returns last line.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string Read(long index)
        {
            // A negative index returns the last line of the newest file in Files, whatever index
            // that line carries.
            if (index < 0)
            {
                return ReadLastLine(Files.LastOrDefault());
            }
            // Lines are matched by text prefix, so "12" also matches a line starting "123".
            // Because a block file is written in ascending order, the exact line for 12 is met
            // first. Null means the file is missing or no line matches.
            string filepath = FindFileByIndex(index);
            if (System.IO.File.Exists(filepath))
            {
                using (FileStream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith(index.ToString()))
                        {
                            return line;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Attempts to read a previous container
        /// </summary>
        /// <param name="index"></param>
        /// <param name="topic"></param>
        /// <param name="encoded"></param>
        /// <param name="type"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public bool TryReadPreviousContainer(long index, string topic, JsonUtilities.JsonArchiver.EncodeCase encoded, string type, out JsonTreeViewer.JsonViewContainer container)
        {
            if (UseMemoryCache)
            {
                // The memory-mode search is used instead of the files.
                return TryReadPreviousContainerInMemory(index, topic, encoded, type, out container);
            }
            try
            {
                // Any exception from the file scan is swallowed and reported as false. Examples
                // are a missing block file, a null topic, or a payload that fails to parse.
                container = ReadPreviousContainer(index, topic, encoded, type);
            }
            catch (Exception)
            {
                container = null;
            }
            return container != null;
        }
        /// <summary>
        /// Read Previous JsonViewContainer
        /// </summary>
        /// <param name="index"></param>
        /// <param name="topic"></param>
        /// <param name="encoded"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public JsonTreeViewer.JsonViewContainer ReadPreviousContainer(long index, string topic, JsonUtilities.JsonArchiver.EncodeCase encoded, string type)
        {
            // Scans backward from the end of index's block file for the nearest line at or below
            // index that passes the filters. It returns that line as a container, or null. The
            // search never moves into earlier block files.
            bool first = true;
            string filepath = FindFileByIndex(index);
            bool subtopic = false;

            bool hasTopic = !string.IsNullOrEmpty(topic);
            // EncodeCase.Both means no filter on the encoded flag.
            bool hasEncode = encoded != JsonUtilities.JsonArchiver.EncodeCase.Both;
            bool hasType = !string.IsNullOrEmpty(type);

            // With no filter at all, only the exact record for index is wanted, and it is found by
            // the prefix "index," including the comma.
            bool ignoreCommas = !hasTopic && !hasEncode && !hasType;

            // FileShare.ReadWrite lets the scan run while the file is also open for appending.
            FileStream fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            char[] buffer = new char[2];
            StreamReader reader;

            // Segments after the fifth form a subtopic. For a seven-segment topic, segments six
            // and seven are joined with "/" into subtopicStr, and "/" plus that text is cut from
            // topic. The topic filter then matches the shorter topic, and the subtopic is looked
            // for inside the payload.
            string[] commands = topic.Split(new string[] { MQTT_Library.MQTT.TopicSeparator }, StringSplitOptions.None);
            string[] subCommands = new string[] { };
            string subtopicStr = string.Empty;
            if (commands.Count() > 5)
            {
                subCommands = commands.Skip(5).ToArray();
                subtopicStr = string.Join("/", subCommands);
                topic = topic.Replace("/" + subtopicStr, string.Empty);
                subtopic = true;
            }

            // The scan starts at the file length, where the two-character read gets nothing. It
            // then moves back one byte per step, testing each offset for a CR LF pair.
            var end = fileStream.Length;

            while (end >= 0)
            {
                fileStream.Seek(end, SeekOrigin.Begin);

                // A new reader is made at each offset, so the two characters come from exactly
                // that position. After them, ReadLine returns the line that follows the pair.
                reader = new StreamReader(fileStream);
                reader.Read(buffer, 0, 2);

                // Offset 0 counts as a line start, so the file's first line is also checked. There
                // the stream is rewound and a fresh reader made, so ReadLine starts at the first
                // character.
                if ((buffer[0] == '\r' && buffer[1] == '\n') || end == 0)
                {
                    if (end == 0)
                    {
                        fileStream.Seek(end, SeekOrigin.Begin);
                        reader = new StreamReader(fileStream);
                    }
                    else if (first)
                    {
                        // The first CR LF met from the end is the last line's own line break, not
                        // the start of a line, so it is skipped.
                        first = false;
                        goto Continue;
                    }

                    string line = reader.ReadLine();
                    if (ignoreCommas)
                    {
                        if (line.StartsWith(index.ToString() + ","))
                        {
                            return ParseLineToContainer(line);
                        }
                    }
                    else
                    {
                        string[] splits = line.Split(new char[] { ',' }, 5);
                        if (long.TryParse(splits[0], out long lineIndex))
                        {
                            // Lines above index are passed over. Going backward, the first line
                            // that passes is therefore the nearest record at or before index.
                            if (lineIndex <= index)
                            {
                                // Topic matching is by substring: a line passes if its topic
                                // contains the requested topic.
                                if (hasTopic && !splits[3].Contains(topic))
                                {
                                    goto Continue;
                                }
                                if (hasEncode)
                                {
                                    switch (encoded)
                                    {
                                        case JsonUtilities.JsonArchiver.EncodeCase.Encoded:
                                            if (splits[1] != "1") goto Continue;
                                            break;
                                        case JsonUtilities.JsonArchiver.EncodeCase.Decoded:
                                            if (splits[1] != "0") goto Continue;
                                            break;
                                        default:
                                            //EncodeCase.Both
                                            break;
                                    }
                                }
                                if (hasType)
                                {
                                    if (splits[2] != type)
                                        goto Continue;
                                }
                                // Without a subtopic the method returns just below, so the stream
                                // is closed now. With a subtopic the scan may still go on to
                                // earlier lines, so the stream stays open until a match.
                                if (!subtopic) fileStream.Close();
                                string[] lineSplits = line.Split(new char[] { ',' }, 5);
                                if (lineSplits[2] == "Protobuf")
                                {
                                    Payload payload = Payload.Parser.ParseJson(lineSplits[4]);
                                    if (!subtopic)
                                    {
                                        return new JsonTreeViewer.JsonViewContainer(payload, lineSplits[3], lineSplits[1] == "1", long.Parse(lineSplits[0]));
                                    }
                                    else
                                    {
                                        // A Protobuf record passes only if one of its metrics has
                                        // exactly the subtopic as its name. Otherwise the scan
                                        // falls through to earlier lines.
                                        foreach (Payload.Types.Metric metric in payload.Metrics)
                                        {
                                            if (metric.Name == subtopicStr)
                                            {
                                                fileStream.Close();
                                                return new JsonTreeViewer.JsonViewContainer(payload, lineSplits[3], lineSplits[1] == "1", long.Parse(lineSplits[0]));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (!subtopic)
                                    {
                                        return new JsonTreeViewer.JsonViewContainer(lineSplits[4], lineSplits[3], lineSplits[1] == "1", long.Parse(lineSplits[0]));
                                    }
                                    else
                                    {
                                        // For JSON records each top-level child of the parsed JSON
                                        // is read for its "ID" value, which must equal subtopicStr
                                        // for the record to pass.
                                        Newtonsoft.Json.Linq.JToken jToken = Newtonsoft.Json.Linq.JToken.Parse(lineSplits[4]);
                                        foreach (var j in jToken.Children())
                                        {
                                            string id = (string)j["ID"];
                                            if (id == subtopicStr)
                                            {
                                                fileStream.Close();
                                                return new JsonTreeViewer.JsonViewContainer(lineSplits[4], lineSplits[3], lineSplits[1] == "1", long.Parse(lineSplits[0]));
                                            }
                                        }
                                    }
                                }


                            }
                        }
                    }
                }

            // Every rejected offset lands here and moves back one byte. Once end passes below 0,
            // the loop ends and null is returned.
            Continue:
                end -= 1;
            }


            return null;
        }
        /// <summary>
        /// Locates and outputs json to specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="line"></param>
        /// <returns>true if json was found is not empty</returns>
        public bool TryReadPrevious(long index, string topic, JsonUtilities.JsonArchiver.EncodeCase encoded, string type, out string line)
        {
            line = ReadPrevious(index, topic, encoded, type);
            // ReadPrevious returns an empty string when nothing matches, so an empty result counts
            // as not found.
            return !string.IsNullOrEmpty(line);
        }
        /// <summary>
        /// seek requirements
        /// <see href="https://stackoverflow.com/questions/953281/read-the-last-lines-from-a-text-file-file-without-reading-the-whole-file"/>
        /// </summary>
        /// <param name="index"></param>
        /// <returns>the archived line, empty if none was found</returns>
        public string ReadPrevious(long index, string topic, JsonUtilities.JsonArchiver.EncodeCase encoded, string type)
        {
            // Uses the same backward scan and filters as ReadPreviousContainer, but without the
            // subtopic step: topic is matched whole by substring. The raw line is returned, and an
            // empty string, not null, means no match.
            string result = "";
            bool first = true;
            string filepath = FindFileByIndex(index);

            bool hasTopic = !string.IsNullOrEmpty(topic);
            bool hasEncode = encoded != JsonUtilities.JsonArchiver.EncodeCase.Both;
            bool hasType = !string.IsNullOrEmpty(type);

            bool ignoreCommas = !hasTopic && !hasEncode && !hasType;


            FileStream fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            char[] buffer = new char[2];
            StreamReader reader;
            string[] splitTopic = topic.Split(new string[] { MQTT_Library.MQTT.TopicSeparator },StringSplitOptions.None);

            var end = fileStream.Length;

            #region a while for testing
            while (end >= 0)
            {
                fileStream.Seek(end, SeekOrigin.Begin);

                reader = new StreamReader(fileStream);
                reader.Read(buffer, 0, 2);

                if ((buffer[0] == '\r' && buffer[1] == '\n') || end == 0)
                {
                    if (end == 0)
                    {
                        fileStream.Seek(end, SeekOrigin.Begin);
                        reader = new StreamReader(fileStream);
                    }
                    else if (first)
                    {
                        first = false;
                        goto Continue;
                    }

                    string line = reader.ReadLine();
                    if (ignoreCommas)
                    {
                        if (line.StartsWith(index.ToString() + ","))
                        {
                            return line;
                        }
                    }
                    else
                    {
                        string[] splits = line.Split(new char[] { ',' }, 5);
                        if (long.TryParse(splits[0], out long lineIndex))
                        {
                            if (lineIndex <= index)
                            {
                                if (hasTopic && !splits[3].Contains(topic))
                                {
                                    goto Continue;
                                }
                                if (hasEncode)
                                {
                                    switch (encoded)
                                    {
                                        case JsonUtilities.JsonArchiver.EncodeCase.Encoded:
                                            if (splits[1] != "1") goto Continue;
                                            break;
                                        case JsonUtilities.JsonArchiver.EncodeCase.Decoded:
                                            if (splits[1] != "0") goto Continue;
                                            break;
                                        default:
                                            //EncodeCase.Both
                                            break;
                                    }
                                }
                                if (hasType)
                                {
                                    if (splits[2] != type)
                                        goto Continue;
                                }
                                fileStream.Close();
                                return line;
                            }
                        }
                    }
                }

            Continue:
                end -= 1;
            }
            #endregion
            return result;
        }

        /// <summary>
        /// Locates and outputs json to specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="line"></param>
        /// <returns>true if json was found is not empty</returns>
        public bool TryReadNext(long index, string topic, JsonUtilities.JsonArchiver.EncodeCase encoded, string type, out string line)
        {
            line = ReadNext(index, topic, encoded, type);
            return !string.IsNullOrEmpty(line);
        }
        public bool TryReadNextContainer(long index, string topic, JsonUtilities.JsonArchiver.EncodeCase encoded, string type, out JsonTreeViewer.JsonViewContainer container)
        {
            if (UseMemoryCache)
            {
                return TryReadNextContainerInMemory(index, topic, encoded, type, out container);
            }
            try
            {
                // A null from ReadNext makes Split throw. The catch turns that, like any parse
                // failure, into false.
                string line = ReadNext(index, topic, encoded, type);
                string[] splits = line.Split(new char[] { ',' }, 5);
                // Builds the container the same way as ParseLineToContainer.
                if (splits[2] == "Protobuf")
                {
                    Payload payload = Payload.Parser.ParseJson(splits[4]);
                    container = new JsonTreeViewer.JsonViewContainer(payload, splits[3], splits[1] == "1", long.Parse(splits[0]));
                }
                else
                {
                    container = new JsonTreeViewer.JsonViewContainer(splits[4], splits[3], splits[1] == "1", long.Parse(splits[0]));
                }

            }
            catch (Exception)
            {
                container = null;
            }
            return container != null;
        }

        /// <summary>
        /// Locates and outputs json to specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>the archived line, null if none was found</returns>
        public string ReadNext(long index, string topic, JsonUtilities.JsonArchiver.EncodeCase encoded, string type)
        {
            // Scans index's block file from the top and returns the first line at or above index
            // that passes the filters, or null. As in Read, a negative index returns the last line
            // of the newest file.
            if (index < 0)
            {
                return ReadLastLine(Files.LastOrDefault());
            }
            string filepath = FindFileByIndex(index);
            bool hasTopic = !string.IsNullOrEmpty(topic);
            bool hasEncode = encoded != JsonUtilities.JsonArchiver.EncodeCase.Both;
            bool hasType = !string.IsNullOrEmpty(type);

            bool ignoreCommas = !hasTopic && !hasEncode && !hasType;
            if (System.IO.File.Exists(filepath))
            {
                using (FileStream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (ignoreCommas)
                        {
                            // With no filters this is a bare prefix test without the trailing
                            // comma, the same test Read uses.
                            if (line.StartsWith(index.ToString()))
                            {
                                return line;
                            }
                        }
                        else
                        {
                            string[] splits = line.Split(new char[] { ',' }, 5);
                            if (long.TryParse(splits[0], out long lineIndex))
                            {
                                // Lines below index are skipped, so the first line that passes is
                                // the nearest record at or after index.
                                if (lineIndex >= index)
                                {
                                    if (hasTopic && !splits[3].Contains(topic))
                                    {
                                        continue;
                                    }
                                    if (hasEncode)
                                    {
                                        // The line's flag is mapped to Encoded or Decoded and must
                                        // equal the requested case.
                                        JsonUtilities.JsonArchiver.EncodeCase lineEncode = splits[1] == "1" ? JsonUtilities.JsonArchiver.EncodeCase.Encoded : JsonUtilities.JsonArchiver.EncodeCase.Decoded;
                                        if (lineEncode != encoded)
                                        {
                                            continue;
                                        }
                                    }
                                    if (hasType)
                                    {
                                        if (splits[2] != type)
                                            continue;
                                    }
                                    return line;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Finds the last line by stepping back one byte at a time from the end and testing for CR
        /// LF. The first pair found is the final line's own break and is skipped; the line after
        /// the second pair is returned. In a one-line file the scan reaches offset 0 and returns
        /// that line.
        /// </summary>
        public string ReadLastLine(string path)
        {
            string result = "";
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            bool first = true;
            char[] buffer = new char[2];
            StreamReader reader;
            for (long end = fileStream.Length; end >= 0; end--)
            {
                fileStream.Seek(end, SeekOrigin.Begin);
                reader = new StreamReader(fileStream);
                reader.Read(buffer, 0, 2);
                if (buffer[0] == '\r' && buffer[1] == '\n')
                {
                    if (first)
                    {
                        first = false;
                        continue;
                    }
                    return reader.ReadLine();
                }
                else
                if (end == 0)
                {
                    fileStream.Seek(end, SeekOrigin.Begin);
                    reader = new StreamReader(fileStream);
                    return reader.ReadLine();
                }
            }

            return result;
        }
        /// <summary>
        /// Reads from each offset to the end of the file and stops when that text begins with CR
        /// LF, after a first offset whose text holds a CR LF has been passed. The line returned
        /// keeps its trailing CR LF.
        /// </summary>
        public string ReadLastLineOLD(string path)
        {
            string result = "";
            FileStream fs = new FileStream(path, FileMode.Open);//path is the file path
            bool first = true;

            for (long i = fs.Length - 2; i > 0; i--)
            {
                fs.Seek(i, SeekOrigin.Begin);
                StreamReader sr = new StreamReader(fs);
                result = sr.ReadToEnd();
                int index = result.IndexOf($"\r\n");
                if (index >= 0)
                {
                    if (first)
                        first = false;
                    else if (index == 0)
                    {
                        fs.Close();
                        return result.Substring(index + 2);
                    }
                }
            }
            fs.Close();
            return result;
        }

        #region Memory Only
        /// <summary>
        /// Attempts to read a previous container
        /// </summary>
        /// <param name="index"></param>
        /// <param name="topic"></param>
        /// <param name="encoded"></param>
        /// <param name="type"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public bool TryReadPreviousContainerInMemory(long index, string topic, JsonUtilities.JsonArchiver.EncodeCase encoded, string type, out JsonTreeViewer.JsonViewContainer container)
        {
            container = null;
            // A null or empty list gives false right away.
            if (MemoryCache == null || MemoryCache.Count == 0) return false;
            try
            {
                // Checks positions from index down to 1 and takes the first container
                // MatchContainers accepts. An index at or past the end of the list throws on
                // access; the exception is logged and false is returned.
                for (int j = (int)index; j > 0; j--)
                {
                    JsonTreeViewer.JsonViewContainer cont = MemoryCache[j];
                    if (MatchContainers(cont, topic, encoded, type))
                    {
                        container = cont;
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError(ex);
            }
            return container != null;
        }
        public bool TryReadNextContainerInMemory(long index, string topic, JsonUtilities.JsonArchiver.EncodeCase encoded, string type, out JsonTreeViewer.JsonViewContainer container)
        {
            container = null;
            if (MemoryCache == null || MemoryCache.Count == 0) return false;
            try
            {
                // Checks positions from index up to the last one. A negative index throws on the
                // first access; the exception is logged and false is returned.
                for (int i = (int)index; i < MemoryCache.Count; i++)
                {
                    JsonTreeViewer.JsonViewContainer cont = MemoryCache[i];
                    if (MatchContainers(cont, topic, encoded, type))
                    {
                        container = cont;
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError(ex);
            }
            return container != null;
        }
        #endregion

        /// <summary>
        /// Decides whether a container passes the topic, encoded and type filters. The topic passes
        /// if the container's topic contains it, so an empty topic passes everything. It also
        /// passes if it is the container's topic plus a separator and a subtopic found in the
        /// container.
        /// </summary>
        private bool MatchContainers(JsonTreeViewer.JsonViewContainer container, string topic, JsonUtilities.JsonArchiver.EncodeCase encoded, string type)
        {
            if (!container.TargetTopic.Contains(topic))
            {
                if (topic.Contains(container.TargetTopic))
                {
                    // For container topic T and requested topic T + separator + "Temp",
                    // subtopicStr is "Temp". A Protobuf container then needs a metric whose name
                    // contains "Temp", while a JSON one needs a child whose ID equals "Temp".
                    string subtopicStr = topic.Replace(container.TargetTopic + MQTT_Library.MQTT.TopicSeparator, string.Empty).Trim();
                    if (container.IsProtobuf)
                    {
                        foreach (Payload.Types.Metric metric in container.Metrics)
                        {
                            if (metric.Name.Contains(subtopicStr))
                                goto Encode;
                        }
                    }
                    else
                    {
                        Newtonsoft.Json.Linq.JToken jToken = container.JToken;
                        foreach (var j in jToken.Children())
                        {
                            string id = (string)j["ID"];
                            if (id == subtopicStr)
                                goto Encode;
                        }
                    }
                }
                return false;
            }
            Encode:
            switch (encoded)
            {
                case JsonUtilities.JsonArchiver.EncodeCase.Encoded:
                    if (!container.Encoded) return false;
                    break;
                case JsonUtilities.JsonArchiver.EncodeCase.Decoded:
                    if (container.Encoded) return false;
                    break;
            }

            if (!string.IsNullOrEmpty(type))
            {
                // Only "Protobuf" and "Json" restrict the result; any other type string passes.
                switch (type)
                {
                    case "Protobuf":
                        if (!container.IsProtobuf) return false;
                        break;
                    case "Json":
                        if(container.IsProtobuf) return false;
                        break;
                }

            }
            return true;
        }

    }
}
