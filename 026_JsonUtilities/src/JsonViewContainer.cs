/*
 * Record read back from the archive. ByteFileIndex is the file offset that the archiver's next or
 * previous navigation takes as its starting point.
 */
using System;
using System.Xml.Serialization;

namespace JsonUtilities
{
    public class JsonViewContainer
    {
        public long ByteFileIndex { get; set; }
        public bool Encoded { get; set; }
        public string TargetTopic { get; set; }
        public int TargetPort { get; set; }
        public ulong MessageCount { get; set; }
        public int RawLineCount { get; set; }
        public DateTime Timestamp { get; set; }
        public string RawJson { get; set; }
        public string PayloadString { get; set; }
    }
}
