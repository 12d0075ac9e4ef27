/*
 * This is the root of the partial OperatingSystemClasses catalogue. This part holds the empty
 * constructor and the COM, Desktop, Drivers, FileSystem and JobObjects groups, and the other parts
 * add further nested structs. Every constant is a public const string whose value equals its own
 * name, so callers read values such as OperatingSystemClasses.FileSystem.Win32_LogicalDisk through
 * the type and never need an instance. Because these are const, their values are copied into
 * calling assemblies at compile time, and a changed value reaches those assemblies only when they
 * are rebuilt.
 */
namespace LiteInterfaces.Win32Provider
{
    /// <summary>
    /// https://learn.microsoft.com/en-us/windows/win32/wmisdk/operating-system-classes
    /// </summary>
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// Holds no state and does nothing. The class only groups the nested structs, and its
        /// constants are reached through type names whether or not an instance is made.
        /// </summary>
        public OperatingSystemClasses()
        {
        }
        /// <summary>
        /// Holds WMI class names for COM and DCOM classes, applications and their settings. Several
        /// names differ only slightly, for example Win32_COMClass, Win32_ClassicCOMClass and
        /// Win32_ClassicCOMClassSettings, so use the exact constant rather than building names by
        /// hand. Casing inside the values is not uniform, as with Win32_ComClassEmulator beside
        /// Win32_COMClass. Each value is kept as written, and WMI matches class names without
        /// regard to case.
        /// </summary>
        public struct COM
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-classiccomapplicationclasses
            /// </summary>
            public const string Win32_ClassicCOMApplicationClasses = "Win32_ClassicCOMApplicationClasses";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-classiccomclass
            /// </summary>
            public const string Win32_ClassicCOMClass = "Win32_ClassicCOMClass";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-classiccomclasssettings
            /// </summary>
            public const string Win32_ClassicCOMClassSettings = "Win32_ClassicCOMClassSettings";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-clientapplicationsetting
            /// </summary>
            public const string Win32_ClientApplicationSetting = "Win32_ClientApplicationSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-comapplication
            /// </summary>
            public const string Win32_COMApplication = "Win32_COMApplication";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-comapplicationclasses
            /// </summary>
            public const string Win32_COMApplicationClasses = "Win32_COMApplicationClasses";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-comapplicationsettings
            /// </summary>
            public const string Win32_COMApplicationSettings = "Win32_COMApplicationSettings";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-comclass
            /// </summary>
            public const string Win32_COMClass = "Win32_COMClass";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-comclassautoemulator
            /// </summary>
            public const string Win32_ComClassAutoEmulator = "Win32_ComClassAutoEmulator";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-comclassemulator
            /// </summary>
            public const string Win32_ComClassEmulator = "Win32_ComClassEmulator";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-componentcategory
            /// </summary>
            public const string Win32_ComponentCategory = "Win32_ComponentCategory";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-comsetting
            /// </summary>
            public const string Win32_COMSetting = "Win32_COMSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-dcomapplication
            /// </summary>
            public const string Win32_DCOMApplication = "Win32_DCOMApplication";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-dcomapplicationaccessallowedsetting
            /// </summary>
            public const string Win32_DCOMApplicationAccessAllowedSetting = "Win32_DCOMApplicationAccessAllowedSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-dcomapplicationlaunchallowedsetting
            /// </summary>
            public const string Win32_DCOMApplicationLaunchAllowedSetting = "Win32_DCOMApplicationLaunchAllowedSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-dcomapplicationsetting
            /// </summary>
            public const string Win32_DCOMApplicationSetting = "Win32_DCOMApplicationSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-implementedcategory
            /// </summary>
            public const string Win32_ImplementedCategory = "Win32_ImplementedCategory";
        }
        /// <summary>
        /// Holds class names for desktop settings, environment variables and the time zone, plus
        /// Win32_UserDesktop. Win32_TimeZone here is a different string from Win32_SystemTimeZone
        /// in OperatingSystemSettings, so the two are not interchangeable.
        /// </summary>
        public struct Desktop
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-desktop
            /// </summary>
            public const string Win32_Desktop = "Win32_Desktop";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-environment
            /// </summary>
            public const string Win32_Environment = "Win32_Environment";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-timezone
            /// </summary>
            public const string Win32_TimeZone = "Win32_TimeZone";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-userdesktop
            /// </summary>
            public const string Win32_UserDesktop = "Win32_UserDesktop";
        }
        /// <summary>
        /// Holds a single constant. Win32_SystemDriver is distinct from Win32_SystemSystemDriver in
        /// OperatingSystemSettings, and the two differ by one repeated word, so check which one is
        /// meant before use.
        /// </summary>
        public struct Drivers
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemdriver
            /// </summary>
            public const string Win32_SystemDriver = "Win32_SystemDriver";
        }
        /// <summary>
        /// Holds class names for directories, disks, partitions, volumes and quotas, including the
        /// association names that link drives to partitions and logical disks to partitions.
        /// Win32_Volume and Win32_VolumeUserQuota also appear in Storage with the same values. The
        /// two copies are separate constants, so changing one leaves the other as it was, and the
        /// groups would then disagree.
        /// </summary>
        public struct FileSystem
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-cimlogicaldevicecimdatafile
            /// </summary>
            public const string Win32_CIMLogicalDeviceCIMDataFile = "Win32_CIMLogicalDeviceCIMDataFile";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-directory
            /// </summary>
            public const string Win32_Directory = "Win32_Directory";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-directoryspecification
            /// </summary>
            public const string Win32_DirectorySpecification = "Win32_DirectorySpecification";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-diskdrivetodiskpartition
            /// </summary>
            public const string Win32_DiskDriveToDiskPartition = "Win32_DiskDriveToDiskPartition";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-diskpartition
            /// </summary>
            public const string Win32_DiskPartition = "Win32_DiskPartition";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-diskquota
            /// </summary>
            public const string Win32_DiskQuota = "Win32_DiskQuota";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicaldisk
            /// </summary>
            public const string Win32_LogicalDisk = "Win32_LogicalDisk";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicaldiskrootdirectory
            /// </summary>
            public const string Win32_LogicalDiskRootDirectory = "Win32_LogicalDiskRootDirectory";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicaldisktopartition
            /// </summary>
            public const string Win32_LogicalDiskToPartition = "Win32_LogicalDiskToPartition";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-mappedlogicaldisk
            /// </summary>
            public const string Win32_MappedLogicalDisk = "Win32_MappedLogicalDisk";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-operatingsystemautochksetting
            /// </summary>
            public const string Win32_OperatingSystemAutochkSetting = "Win32_OperatingSystemAutochkSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-quotasetting
            /// </summary>
            public const string Win32_QuotaSetting = "Win32_QuotaSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shortcutfile
            /// </summary>
            public const string Win32_ShortcutFile = "Win32_ShortcutFile";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-subdirectory
            /// </summary>
            public const string Win32_SubDirectory = "Win32_SubDirectory";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systempartitions
            /// </summary>
            public const string Win32_SystemPartitions = "Win32_SystemPartitions";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-volume
            /// </summary>
            public const string Win32_Volume = "Win32_Volume";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-volumequota
            /// </summary>
            public const string Win32_VolumeQuota = "Win32_VolumeQuota";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-volumequotasetting
            /// </summary>
            public const string Win32_VolumeQuotaSetting = "Win32_VolumeQuotaSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-volumeuserquota
            /// </summary>
            public const string Win32_VolumeUserQuota = "Win32_VolumeUserQuota";
        }
        /// <summary>
        /// Holds class names for named job objects with their limits, accounting and statistics,
        /// and for the LUID, SID and token structures grouped with them. Like the other groups,
        /// this struct has only const members, so an instance carries nothing, and the constants
        /// are used through the type name.
        /// </summary>
        public struct JobObjects
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-collectionstatistics
            /// </summary>
            public const string Win32_CollectionStatistics = "Win32_CollectionStatistics";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-luid
            /// </summary>
            public const string Win32_LUID = "Win32_LUID";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-luidandattributes
            /// </summary>
            public const string Win32_LUIDandAttributes = "Win32_LUIDandAttributes";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-namedjobobject
            /// </summary>
            public const string Win32_NamedJobObject = "Win32_NamedJobObject";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-namedjobobjectactginfo
            /// </summary>
            public const string Win32_NamedJobObjectActgInfo = "Win32_NamedJobObjectActgInfo";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-namedjobobjectlimit
            /// </summary>
            public const string Win32_NamedJobObjectLimit = "Win32_NamedJobObjectLimit";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-namedjobobjectlimitsetting
            /// </summary>
            public const string Win32_NamedJobObjectLimitSetting = "Win32_NamedJobObjectLimitSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-namedjobobjectprocess
            /// </summary>
            public const string Win32_NamedJobObjectProcess = "Win32_NamedJobObjectProcess";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-namedjobobjectseclimit
            /// </summary>
            public const string Win32_NamedJobObjectSecLimit = "Win32_NamedJobObjectSecLimit";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-namedjobobjectseclimitsetting
            /// </summary>
            public const string Win32_NamedJobObjectSecLimitSetting = "Win32_NamedJobObjectSecLimitSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-namedjobobjectstatistics
            /// </summary>
            public const string Win32_NamedJobObjectStatistics = "Win32_NamedJobObjectStatistics";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-sidandattributes
            /// </summary>
            public const string Win32_SIDandAttributes = "Win32_SIDandAttributes";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-tokengroups
            /// </summary>
            public const string Win32_TokenGroups = "Win32_TokenGroups";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-tokenprivileges
            /// </summary>
            public const string Win32_TokenPrivileges = "Win32_TokenPrivileges";

        }
    }
}
