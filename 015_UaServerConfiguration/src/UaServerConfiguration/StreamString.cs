using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UaServerConfiguration
{
    /// <summary>
    /// Defines methods to write and read a string to a stream.
    /// </summary>
    public class StreamString
    {
        /// <summary>
        /// The stream to use when transmitting the data. 
        /// </summary>
        private Stream stream;

        /// <summary>
        /// The encoding the write the string with when transmitting.
        /// </summary>
        private UnicodeEncoding encoding;

        /// <summary>
        /// Constructor for StreamString, creates the needed parts to send and receive the string accross the pipes.
        /// </summary>
        /// <param name="ioStream"></param>
        public StreamString(Stream ioStream)
        {
            stream = ioStream;
            // UnicodeEncoding here is UTF-16 little-endian, so each character takes two bytes and
            // GetBytes adds no byte-order mark.
            encoding = new UnicodeEncoding();
        }

        /// <summary>
        /// Receives and returns some text from a pipe as a string.
        /// </summary>
        /// <returns></returns>
        public string ReadString()
        {
            int len;
            // The two-byte length prefix is high byte first: bytes 0x01 then 0x2C give 1 * 256 +
            // 44 = 300 payload bytes.
            len = stream.ReadByte() * 256;
            len += stream.ReadByte();
            var inBuffer = new byte[len];
            int total = 0;
            while (total < len)
            {
                int got = stream.Read(inBuffer, total, len - total);
                if (got == 0)
                {
                    break;
                }
                total += got;
            }

            return encoding.GetString(inBuffer);
        }

        /// <summary>
        /// Writes a string to a pipe
        /// </summary>
        /// <param name="outString"></param>
        /// <returns></returns>
        public int WriteString(string outString)
        {
            byte[] outBuffer = encoding.GetBytes(outString);
            int len = outBuffer.Length;
            // The prefix can hold at most 65535, so only that many bytes of a longer payload are
            // written.
            if (len > UInt16.MaxValue)
            {
                len = (int)UInt16.MaxValue;
            }
            // High byte first, matching ReadString; a length of 300 is written as 1 then 44.
            stream.WriteByte((byte)(len / 256));
            stream.WriteByte((byte)(len & 255));
            stream.Write(outBuffer, 0, len);
            stream.Flush();

            // Counts the full encoded size plus the two prefix bytes; "abc" gives 6 + 2 = 8.
            return outBuffer.Length + 2;
        }

        /// <summary>
        /// Attempt to asynchronously write a string to a pipe.
        /// </summary>
        /// <param name="outString"></param>
        /// <returns></returns>
        public int AsyncWriteString(string outString)
        {
            byte[] outBuffer = encoding.GetBytes(outString);
            int len = outBuffer.Length;
            if (len > UInt16.MaxValue)
            {
                len = (int)UInt16.MaxValue;
            }

            stream.WriteByte((byte)(len / 256));
            stream.WriteByte((byte)(len & 255));
            stream.BeginWrite(outBuffer, 0, len, new AsyncCallback(asynccallback), null);

            stream.Flush();

            return outBuffer.Length + 2;
        }

        /// <summary>
        /// Attempt to asynchronously read a string from a pipe.
        /// </summary>
        /// <returns></returns>
        public string AsyncReadString()
        {
            // The prefix is read synchronously; only the payload read is begun asynchronously.
            int len;
            len = stream.ReadByte() * 256;
            len += stream.ReadByte();
            var inBuffer = new byte[len];
            IAsyncResult readResult = stream.BeginRead(inBuffer, 0, len, new AsyncCallback(readcallback), null);
            stream.EndRead(readResult);

            return encoding.GetString(inBuffer);
        }

        private void readcallback(IAsyncResult ar)
        {
        }

        private void asynccallback(IAsyncResult ar)
        {
        }
    }
}
