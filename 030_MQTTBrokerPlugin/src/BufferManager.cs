/*
 * Appends text lines to a buffer file and moves to a new file once the current one has reached a
 * size limit. File names are "Buffer-" plus the current local time as month, day, four-digit year,
 * hours, minutes and seconds. When a new name already exists, its trailing digits are counted up
 * until a free name is found. FilePath holds the file in use and changes only when a new file is
 * started.
 */
using System.IO;
using System.Text;
using System.Linq;

namespace MQTT_Broker_Plugin {
    class BufferManager {
        #region Properties
        private static string FileName {get;set;} = "Buffer";

        public string FilePath {private set;get;}
        public int FileSize { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Default limit is 5,000,000, compared with the file's length in bytes.
        /// </summary>
        public BufferManager() : this(5000000){}

        public BufferManager(int file_size) {
            FilePath = $"{FileName}-{System.DateTime.Now.ToString("MMddyyyyHHmmss")}";
            FileSize = file_size;
        }
        
        /// <summary>
        /// Name for a new file when the current one is too large
        /// </summary>
        /// <returns></returns>
        private string IncrementSuffix() {
            return $"{FileName}-{System.DateTime.Now.ToString("MMddyyyyHHmmss")}";
        }

        /// <summary>
        /// Adds one to the trailing number in a name, carrying leftward: "...15" becomes "...16"
        /// and "...19" becomes "...20".
        /// </summary>
        private string IncrementSuffix(string file_name) {
            int last_number = 0;
            int index = file_name.Length - 1;
            while(index > 0) {
                if(!int.TryParse(file_name[index].ToString(), out int number))
                {
                    var value = last_number + 1;
                    string output = value.ToString();
                    var builder = new StringBuilder(file_name);
                    builder.Remove(index + 1, file_name.Length - (index+1));
                    builder.Insert(index + 1, output);
                    file_name = builder.ToString();
                    break;
                }
                else
                {
                    last_number = number;
                    number++;
                    var builder = new StringBuilder(file_name);
                    // Last() keeps a single digit, so 9 plus one is written as 0 and the loop
                    // moves left to carry.
                    builder[index] = number.ToString().Last();
                    file_name = builder.ToString();
                    if(number != 10) { 
                        break;
                    }
                }
                index--;
            }

            return file_name;
        }
        #endregion

        /// <summary>
        /// Write to file.
        /// </summary>
        /// <param name="line"></param>
        public void Write(string line) {
            using(var stream = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.Read)) {
                // The size is checked before writing, so a file can end up larger than FileSize by
                // the last line written.
                if(stream.Length < FileSize) {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.WriteLine(line);
                    }
                } else {
                    var next = IncrementSuffix();
                    // Two switches within one second give the same timestamp name, so it is
                    // counted up until no file has that name.
                    while(File.Exists(next)) {
                        next = IncrementSuffix(next);
                    }
                    FilePath = next;
                    // Retries with a path that does not exist yet, so the nested call starts at
                    // length zero and writes the line.
                    Write(line);
                }
            }
        }
    }
}
