/*
 * Serializable settings: input file path, 1-based row window, field delimiter and
 * column-name-to-source-index map.
 */
using System;
using System.Collections.Generic;

namespace CSVfileServer
{
    [Serializable]
    class Configuration
    {
        public string Path { get; set; }
        public int StartPostion { get; set; }
        public int EndPosition { get; set; }
        public String Delimiter { get; set; }
        public Dictionary<string,int> ColumnIndexes { get; set; }

    }
}
