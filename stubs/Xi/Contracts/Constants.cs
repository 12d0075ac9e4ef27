// Stand-in for the Xi SDK constants (Xi.Contracts.Constants): role ids, list element options and status parts.
// Only the members the project calls.
using Xi.Contracts.Data;

namespace Xi.Contracts.Constants
{
    public static class ObjectRoleIds
    {
        /// <summary>A new id on every call, so a caller may change the one it got.</summary>
        public static TypeId OpcLeafRoleId { get { return new TypeId("Xi", null, "OpcLeaf"); } }
        public static TypeId OpcBranchRoleId { get { return new TypeId("Xi", null, "OpcBranch"); } }
    }

    public enum ListElementOptions : uint
    {
        Default = 0,
        None = 0,
    }

    /// <summary>List types of DefineList.</summary>
    public static class StandardListType
    {
        public const uint DataList = 1;
        public const uint DataJournalList = 2;
        public const uint EventList = 3;
        public const uint EventJournalList = 4;
    }

    /// <summary>Values of the flags byte of a status code.</summary>
    public enum QualityStatus : byte
    {
        Ok = 0,
        Ok_Other = 2,
        Ok_Failed = 3,
    }

    /// <summary>Values of the additional detail of a status code.</summary>
    public static class SubCodes
    {
        public const ushort Ok = 0;
    }
}
