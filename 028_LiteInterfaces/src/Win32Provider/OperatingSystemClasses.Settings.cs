namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/operating-system-settings-wmi-classes
        /// </summary>
        public struct OperatingSystemSettings
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-bootconfiguration
            /// </summary>
            public const string Win32_BootConfiguration = "Win32_BootConfiguration";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-computersystem
            /// </summary>
            public const string Win32_ComputerSystem = "Win32_ComputerSystem";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-computersystemprocessor
            /// </summary>
            public const string Win32_ComputerSystemProcessor = "Win32_ComputerSystemProcessor";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-computersystemproduct
            /// </summary>
            public const string Win32_ComputerSystemProduct = "Win32_ComputerSystemProduct";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-dependentservice
            /// </summary>
            public const string Win32_DependentService = "Win32_DependentService";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-loadordergroup
            /// </summary>
            public const string Win32_LoadOrderGroup = "Win32_LoadOrderGroup";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-loadordergroupservicedependencies
            /// </summary>
            public const string Win32_LoadOrderGroupServiceDependencies = "Win32_LoadOrderGroupServiceDependencies";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-loadordergroupservicemembers
            /// </summary>
            public const string Win32_LoadOrderGroupServiceMembers = "Win32_LoadOrderGroupServiceMembers";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-operatingsystem
            /// </summary>
            public const string Win32_OperatingSystem = "Win32_OperatingSystem";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-operatingsystemqfe
            /// </summary>
            public const string Win32_OperatingSystemQFE = "Win32_OperatingSystemQFE";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-osrecoveryconfiguration
            /// </summary>
            public const string Win32_OSRecoveryConfiguration = "Win32_OSRecoveryConfiguration";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-quickfixengineering
            /// </summary>
            public const string Win32_QuickFixEngineering = "Win32_QuickFixEngineering";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-startupcommand
            /// </summary>
            public const string Win32_StartupCommand = "Win32_StartupCommand";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systembootconfiguration
            /// </summary>
            public const string Win32_SystemBootConfiguration = "Win32_SystemBootConfiguration";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemdesktop
            /// </summary>
            public const string Win32_SystemDesktop = "Win32_SystemDesktop";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemdevices
            /// </summary>
            public const string Win32_SystemDevices = "Win32_SystemDevices";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemloadordergroups
            /// </summary>
            public const string Win32_SystemLoadOrderGroups = "Win32_SystemLoadOrderGroups";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemnetworkconnections
            /// </summary>
            public const string Win32_SystemNetworkConnections = "Win32_SystemNetworkConnections";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemoperatingsystem
            /// </summary>
            public const string Win32_SystemOperatingSystem = "Win32_SystemOperatingSystem";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemprocesses
            /// </summary>
            public const string Win32_SystemProcesses = "Win32_SystemProcesses";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemprogramgroups
            /// </summary>
            public const string Win32_SystemProgramGroups = "Win32_SystemProgramGroups";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemresources
            /// </summary>
            public const string Win32_SystemResources = "Win32_SystemResources";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemservices
            /// </summary>
            public const string Win32_SystemServices = "Win32_SystemServices";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemsetting
            /// </summary>
            public const string Win32_SystemSetting = "Win32_SystemSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemsystemdriver
            /// </summary>
            public const string Win32_SystemSystemDriver = "Win32_SystemSystemDriver";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemtimezone
            /// </summary>
            public const string Win32_SystemTimeZone = "Win32_SystemTimeZone";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemusers
            /// </summary>
            public const string Win32_SystemUsers = "Win32_SystemUsers";
        }
    }
}
