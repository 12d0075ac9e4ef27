/*
 * Adds WMI class names for Start menu program groups, together with their items, directories and
 * data files, to OperatingSystemClasses. Each value equals its constant name, so the string can be
 * passed directly wherever a class name is expected.
 */
namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// The struct serves only as a container. Its const members are static, so they are read as
        /// OperatingSystemClasses.StartMenu.Win32_ProgramGroupOrItem and the like without creating
        /// an instance.
        /// </summary>
        public struct StartMenu
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalprogramgroup
            /// </summary>
            public const string Win32_LogicalProgramGroup = "Win32_LogicalProgramGroup";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalprogramgroupdirectory
            /// </summary>
            public const string Win32_LogicalProgramGroupDirectory = "Win32_LogicalProgramGroupDirectory";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalprogramgroupitem
            /// </summary>
            public const string Win32_LogicalProgramGroupItem = "Win32_LogicalProgramGroupItem";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalprogramgroupitemdatafile
            /// </summary>
            public const string Win32_LogicalProgramGroupItemDataFile = "Win32_LogicalProgramGroupItemDataFile";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-programgroupcontents
            /// </summary>
            public const string Win32_ProgramGroupContents = "Win32_ProgramGroupContents";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-programgrouporitem
            /// </summary>
            public const string Win32_ProgramGroupOrItem = "Win32_ProgramGroupOrItem";
        }
    }
}
