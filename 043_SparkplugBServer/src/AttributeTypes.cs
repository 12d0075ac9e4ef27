/*
 * Defines string constants for item attribute keys, where each constant's value is exactly its own
 * identifier, so code can name these keys without repeating raw literals.
 */
namespace SparkplugBServer
{
    public struct AttributeTypes
    {
        public const string ItemID = "ItemID";
        public const string Alias = "Alias";
        public const string Name = "Name";
        public const string Value = "Value";
        public const string DataType = "DataType";
        public const string Quality = "Quality"; 
        public const string Timestamp = "Timestamp";
        public const string Description = "Description";
        public const string Computer = "Computer";
        public const string Server = "Server";
        /// <summary>
        /// Sequence, Historical and Transient keep the same rule: renaming a constant changes only
        /// how code refers to it, not the key text it supplies.
        /// </summary>
        public const string Sequence = "Sequence";
        public const string Historical = "Historical";
        public const string Transient = "Transient";
    }
}
