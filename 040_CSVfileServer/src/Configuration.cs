using System;
using System.Collections.Generic;

namespace CSVfileServer
{
    /// <summary>
    /// Configuration Object provides configuration used by ConfigurationManager.
    /// </summary>
    [Serializable()]
    class Configuration
    {
        /// <summary>
        /// Path to Csv file. 
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Index to start reading configuration.
        /// </summary>
        public int StartPostion { get; set; }
        /// <summary>
        /// Index to end reading configuration.
        /// </summary>
        public int EndPosition { get; set; }
        /// <summary>
        /// Delimiter used to separated Csv contents.
        /// </summary>
        public string Delimiter { get; set; }
        /// <summary>
        /// Column indexes used in reading Csv contents.
        /// </summary>
        public Dictionary<string, int> ColumnIndexes { get; set; }
    }
}
