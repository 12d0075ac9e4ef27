/*
 * Gives each data type a distinct uint code, numbered consecutively from 1 (Int8) to 21
 * (PropertySetList), with no gaps and no zero code.
 */
namespace SparkplugBServer
{
    public struct SparkplugDataTypes
    {
        public const uint Int8 = 1;
        public const uint Int16 = 2;
        public const uint Int32 = 3;
        public const uint Int64 = 4;
        public const uint UInt8 = 5;
        public const uint UInt16 = 6;
        public const uint UInt32 = 7;
        public const uint UInt64 = 8;
        public const uint Float = 9;
        public const uint Double = 10;
        public const uint Boolean = 11;
        public const uint String = 12;
        public const uint DateTime = 13;
        public const uint Text = 14;
        public const uint UUID = 15;
        /// <summary>
        /// Because these are const fields, code in other assemblies copies the numbers in when it
        /// is compiled, so changing a value here needs those assemblies rebuilt.
        /// </summary>
        public const uint DataSet = 16;
        public const uint Bytes = 17;
        public const uint File = 18;
        public const uint Template = 19;
        public const uint PropertySet = 20;
        public const uint PropertySetList = 21;
    }
}
