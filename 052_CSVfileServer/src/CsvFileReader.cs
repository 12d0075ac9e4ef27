/*
 * Loads every line of a text file into memory and keeps a row window defined by 0-based start and
 * end indexes plus a row count. The setters take 1-based positions and recompute the count, and
 * SelectRows returns the lines in that window split by Delimiter. ReadRawFile initially makes the
 * window cover the whole file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CSVfileServer
{
    class CsvFileReader
    {

        public string Path { get; }
        public string Delimiter { get; set; } = ",";
        /// <summary>
        /// Public positions are 1-based views of the 0-based fields.
        /// </summary>
        public int StartPosition { get { return _startPosition + 1; } }
        public int EndPosition { get { return _endPosition + 1; } }
        public int RowCount { get {  return _rowCount; } }
        private List<String> _fileLines;


        private List<String> _delimiters = new List<String>() {",",";","->","*"};
        private int _dlIndex = 1;
        private int _startPosition = 0;
        private int _endPosition = 0;
        private int _rowCount = 0;
        public CsvFileReader()
        {

        }
        public CsvFileReader(String path)
        {
            Path = path;
            ReadRawFile(path);
        }
        public void ReadRawFile(String path)
        {
            // Throws when the path is empty or no file exists there.
            if(path == "" || !File.Exists(path))
            {
                throw new Exception("File path cannot be empty.");
            }
            _fileLines = new List<String>();
            using (var reader = new StreamReader(path))
            {
                String line;
                var positions = 0;
                while((line = reader.ReadLine()) != null)
                {
                    positions++;
                    _fileLines.Add(line);
                }
                SetReadLength(positions);
                
            }
        }
        public List<String[]> SelectRows()
        {
            // Skip past the last line yields no rows and Take stops at the last line, so an end
            // beyond the file is tolerated.
            return _fileLines.Skip(_startPosition).Take(_rowCount).Select(line => line.Split(new String[] { Delimiter }, StringSplitOptions.None)).ToList();
        }
        private void FindDelimiter()
        {
            // Ends with the first candidate found on every line, or "," when none is.
            foreach (var delimiter in _delimiters)
            {
                if (CheckDelimiter(delimiter))
                {
                    Delimiter = delimiter;
                    break;
                }
                Delimiter = _delimiters[0];
            }
        }
        /// <summary>
        /// True only when every line contains value at least once; an empty line fails every
        /// candidate.
        /// </summary>
        private bool CheckDelimiter(String value)
        {
            if (_fileLines == null) throw new Exception("");
            foreach (var line in _fileLines)
            {
                var count = line.Split(new String[] { value }, StringSplitOptions.None).Length - 1;
                if (count == 0)
                {
                    return false;
                }
            }
            return true;
        }
        private void SwitchDelimiter()
        {

            // Cycles through the candidates; e.g. with 4 candidates, index 3 wraps to 0.
            _dlIndex = (_dlIndex + 1) >= _delimiters.Count ? 0 : _dlIndex + 1;
        }
        public void SetEndPosition(int value)
        {
            // Row count is end - start + 1, clamped at 0; e.g. start 5 and end 2 give -2, stored
            // as 0 rows.
            _endPosition = value - 1;
            var rows = _endPosition - _startPosition + 1;
            _rowCount = rows < 0 ? 0 : rows;
           
        }
        public void SetStartPosition(int value)
        {
            _startPosition = value - 1;
           var rows =  _endPosition - _startPosition + 1;
            _rowCount = rows < 0 ? 0 : rows;
        }
        /// <summary>
        /// Clamps the count to between 0 and the line count, then places the end so the window
        /// spans that many lines from the start.
        /// </summary>
        public void SetReadLength(int value)
        {
            _rowCount = value < 1 ? 0 : value;
            _rowCount = _rowCount > _fileLines.Count ? _fileLines.Count : _rowCount;
            _endPosition = (_startPosition) + _rowCount - 1;
        }
    }
}
