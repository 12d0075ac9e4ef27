/*
 * Maps .NET types and type-name strings to a fixed set of sixteen System type names, to
 * plain-language range descriptions, and back to Type objects. GetKnownDataType and GetDescription
 * match the short type name case-insensitively against the same sixteen names. ConvertToType
 * instead resolves a name through Type.GetType after adding the System namespace.
 */
using System;

namespace CommonInterfaces
{
    public class KnownDataTypes
    {
        /// <summary>
        /// These values equal the Name property of the matching System types, which is why
        /// GetKnownDataType can return them for a lower-cased Name match.
        /// </summary>
        public struct Types
        {
            public const string Boolean = "Boolean";
            public const string Byte = "Byte";
            public const string Char = "Char";
            public const string DateTime = "DateTime";
            public const string Decimal = "Decimal";
            public const string Double = "Double";
            public const string Int16 = "Int16";
            public const string Int32 = "Int32";
            public const string Int64 = "Int64";
            public const string Object = "Object";
            public const string SByte = "SByte";
            public const string Single = "Single";
            public const string String = "String";
            public const string UInt16 = "UInt16";
            public const string UInt32 = "UInt32";
            public const string UInt64 = "UInt64";
        }

        /// <summary>
        /// Uses Type.Name, so the namespace is ignored, and arrays or generics fall to the default:
        /// typeof(int[]) gives "Int32[]". A type outside the list, such as Guid, returns its own
        /// Name unchanged. A null type throws NullReferenceException.
        /// </summary>
        public static string GetKnownDataType(Type type)
        {
            switch (type.Name.ToLower())
            {
                case "boolean":
                    return Types.Boolean;
                case "byte":
                    return Types.Byte;
                case "char":
                    return Types.Char;
                case "datetime":
                    return Types.DateTime;
                case "decimal":
                    return Types.Decimal;
                case "double":
                    return Types.Double;
                case "int16":
                    return Types.Int16;
                case "int32":
                    return Types.Int32;
                case "int64":
                    return Types.Int64;
                case "object":
                    return Types.Object;
                case "sbyte":
                    return Types.SByte;
                case "single":
                    return Types.Single;
                case "string":
                    return Types.String;
                case "uint16":
                    return Types.UInt16;
                case "uint32":
                    return Types.UInt32;
                case "uint64":
                    return Types.UInt64;
                default:
                    return type.Name;
            }
        }

        /// <summary>
        /// Passes Name, not FullName, so the System. stripping in the string overload does not come
        /// into play here.
        /// </summary>
        public static string GetDescription(Type type)
        {
            return GetDescription(type.Name);
        }

        public static string GetDescription(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                // Null or empty input is rejected with ArgumentException; any other unknown name
                // yields an empty string instead.
                throw new ArgumentException("Parameter \"type\" passed in was Empty or NULL.");
            }

            // Replace removes every occurrence of "System.", not only the prefix, so
            // "System.Int32" becomes "Int32" before the case-insensitive match.
            if (type.StartsWith("System."))
            {
                type = type.Replace("System.", string.Empty);
            }

            switch (type.ToLower())
            {
                case "boolean":
                    return "(True or False)";
                case "byte":
                    return "Unsigned 8-bit integer from 0 to 255.";
                case "char":
                    return "Unicode 16-bit character from U+0000 to U+ffff";
                case "datetime":
                    return "An instant in time, typically expressed as a date and time of day.";
                case "decimal":
                    return "Represents a decimal number.";
                case "double":
                    return "Represents a double-precision floating - point number.";
                case "int16":
                    return "Signed 16-bit integer from -32,768 to 32,767.";
                case "int32":
                    return "Signed 32-bit integer from -2,147,483,648 to 2,147,483,647.";
                case "int64":
                    return "Signed 64-bit integer from –9,223,372,036,854,775,808 to 9,223,372,036,854,775,807.";
                case "object":
                    return "Assign values of any type";
                case "sbyte":
                    return "Signed 8-bit integer from -128 to 127.";
                case "single":
                    return "Single-precision floating - point number.";
                case "string":
                    return "(Text)";
                case "uint16":
                    return "Unsigned 16-bit integer from 0 to 65,535.";
                case "uint32":
                    return "Unsigned 32-bit integer from 0 to 4,294,967,295.";
                case "uint64":
                    return "Unsigned 64-bit integer from 0 to 18,446,744,073,709,551,615.";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Type.GetType with a namespace-qualified but not assembly-qualified name only finds types
        /// in the calling assembly or the core library, and returns null rather than throwing when
        /// none matches. The match is case-sensitive: "Int32" becomes "System.Int32" and resolves,
        /// while "int32" becomes "System.int32" and gives null. A null argument throws on
        /// StartsWith.
        /// </summary>
        public static Type ConvertToType(string type)
        {
            if (!type.StartsWith("System."))
            {
                type = "System." + type;
            }

            return Type.GetType(type);
        }
    }
}
