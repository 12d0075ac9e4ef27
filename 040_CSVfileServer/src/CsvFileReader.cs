using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CSVfileServer
{
    /// <summary>
    /// CsvFileReader is a class used to generate Csv out of csv files.
    /// </summary>
    class CsvFileReader
    {
        /// <summary>
        /// Directory/Path to a Csv file.
        /// </summary>
        public string Path { get; }
        /// <summary>
        /// Index to start reading Csv rows.
        /// </summary>
        public int StartPosition { get => _startPosition + 1; }
        /// <summary>
        /// Index to end reading Csv rows.
        /// </summary>
        public int EndPosition { get => _endPosition + 1; }
        /// <summary>
        /// Number of Csv rows collected.
        /// </summary>
        public int RowCount { get => _rowCount; }

        private List<string> _fileLines;
        /// <summary>
        /// Delimiters used to separate Csv contents.
        /// </summary>
        private List<string> _delimiters = new List<string>() { ",", ";", "->", "*" };
        /// <summary>
        /// Current delimiter used to parse Csv Contents.
        /// </summary>
        public string Delimiter { get; set; } = ",";
        private int _dlIndex = 1;
        private int _startPosition = 0;
        private int _endPosition = 0;
        private int _rowCount = 0;

        /// <summary>
        /// Constructor for CsvFileReader class. 
        /// </summary>
        public CsvFileReader() { }

        /// <summary>
        /// Constructor for CsvFileReader class. Takes in a path to read a Csv file.
        /// </summary>
        /// <param name="path"></param>
        public CsvFileReader(string path) {
            Path = path;
            ReadRawFile(path);
        }
        /// <summary>
        /// Function that parses a file directory.
        /// </summary>
        /// <param name="path"></param>
        public void ReadRawFile(string path) {
            if (path == "" || !File.Exists(path)) {
                throw new Exception("File path cannot be empty.");
            }

            _fileLines = new List<string>();

            using (StreamReader stream = new StreamReader(path)) 
            {
                string line;
                int line_count = 0;
                while ((line = stream.ReadLine()) != null)
                {
                    line_count ++;
                    _fileLines.Add(line);
                }
                SetReadLength(line_count);
            }
        }
        /// <summary>
        /// Select specific rows within the csv file.
        /// </summary>
        /// <returns></returns>
        public List<string[]> SelectRows()
        {
            return _fileLines.Skip(_startPosition)
                            .Take(_rowCount)
                            .Select(line => line.Split(new string[] {Delimiter}, StringSplitOptions.None))
                            .ToList();
        }
        /// <summary>
        /// Find delimiter on current list of delimiters available to the program.
        /// </summary>
        private void FindDelimiter() {
            foreach (string dl in _delimiters) {
                if (CheckDelimiter(dl))
                {
                    Delimiter = dl;
                    break;
                }
                else {
                    Delimiter = _delimiters[0];
                }
            }
        }
        /// <summary>
        /// Check Csv contents using provided delimiter.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool CheckDelimiter(string value)
        {
            if (_fileLines is null)
            {
                throw new Exception("");
            }

            foreach (string line in _fileLines) {
                if (line.Split(new string[] { value }, StringSplitOptions.None).Length == 1) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Switches delimiters.
        /// </summary>
        private void SwitchDelimiter() {
            _dlIndex = (_dlIndex + 1) >= _delimiters.Count() ? 0 : _dlIndex + 1;
        }
        /// <summary>
        /// Set's end position based on a value provided. The value is immediately corrected once function is called.
        /// </summary>
        /// <param name="value"></param>
        public void SetEndPosition(int value) {
            int temp = value - 1;
            _endPosition = temp;
            int temp_count = _endPosition - _startPosition + 1;
            _rowCount = temp_count < 0 ? 0 : temp_count;
        }
        /// <summary>
        /// Set's start position based on a value provided. The value is immediately corrected once function is called.
        /// </summary>
        /// <param name="value"></param>
        public void SetStartPosition(int value) {
            int temp = value - 1;
            _startPosition = temp;
            int temp_count = _endPosition - _startPosition + 1;
            _rowCount = temp_count < 0 ? 0 : temp_count;
        }
        /// <summary>
        /// Set's the length of the reading segment to a value provided. This function immediately ensures boundaries exists of value when called.
        /// </summary>
        /// <param name="value"></param>
        public void SetReadLength(int value) {
            _rowCount = value < 1 ? 0 : value;
            _rowCount = _rowCount > _fileLines.Count ? _fileLines.Count : _rowCount;
            _endPosition = _startPosition + _rowCount - 1;
        }
    }
}
