/*
 * Plain data holder for one archived message: index, total count, encoding flag, time, topic, JSON
 * text, size and byte offset. Every property is marked as an XML attribute, so XmlSerializer
 * writes each as an attribute rather than an element.
 */
using System;
using System.Xml.Serialization;

using JsonUtilities;

namespace JsonUtilities
{
    public class JsonContainer
    {
        [XmlAttribute]
        public ulong Index { get; set; }

        [XmlAttribute]
        public ulong TotalCount { get; set; }

        [XmlAttribute]
        public bool Encode { get; set; }

        [XmlAttribute]
        public DateTime Timestamp { get; set; }

        [XmlAttribute]
        public string Topic { get; set; }

        [XmlAttribute]
        public string Json { get; set; }

        [XmlAttribute]
        public int ByteSize { get; set; }

        [XmlAttribute]
        public long ByteIndex { get; set; }

        
        /// <summary>
        /// Starts as true for both constructors unless set afterwards.
        /// </summary>
        [XmlAttribute]
        public bool IsProtobuf { get; set; } = true;

        #region Constructors
        public JsonContainer()
        {

        }

        /// <summary>
        /// Fills every property except IsProtobuf, which keeps its default.
        /// </summary>
        public JsonContainer(
            ulong index, 
            bool encode, 
            DateTime timestamp, 
            string topic, 
            string json,
            int byte_size,
            ulong total_count,
            long byte_index)
        {
            Index = index;
            Encode = encode;
            Timestamp = timestamp;
            Topic = topic;
            Json = json;
            ByteSize = byte_size;
            TotalCount = total_count;
            ByteIndex = byte_index;
        }
        #endregion
    }
}
