namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/wmisdk/memory-and-page-file-classes
        /// </summary>
        public struct MemoryandPageFiles
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-pagefile
            /// </summary>
            public const string Win32_PageFile = "Win32_PageFile";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-pagefileelementsetting
            /// </summary>
            public const string Win32_PageFileElementSetting = "Win32_PageFileElementSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-pagefilesetting
            /// </summary>
            public const string Win32_PageFileSetting = "Win32_PageFileSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-pagefileusage
            /// </summary>
            public const string Win32_PageFileUsage = "Win32_PageFileUsage";
        }
    }
}
