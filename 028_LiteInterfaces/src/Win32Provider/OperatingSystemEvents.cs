namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/operating-system-events-wmi-provider
        /// </summary>
        public struct OperatingSystemEvents
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-computershutdownevent
            /// </summary>
            public const string Win32_ComputerShutdownEvent = "Win32_ComputerShutdownEvent";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-computersystemevent
            /// </summary>
            public const string Win32_ComputerSystemEvent = "Win32_ComputerSystemEvent";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-devicechangeevent
            /// </summary>
            public const string Win32_DeviceChangeEvent = "Win32_DeviceChangeEvent";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-moduleloadtrace
            /// </summary>
            public const string Win32_ModuleLoadTrace = "Win32_ModuleLoadTrace";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-moduletrace
            /// </summary>
            public const string Win32_ModuleTrace = "Win32_ModuleTrace";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-processstarttrace
            /// </summary>
            public const string Win32_ProcessStartTrace = "Win32_ProcessStartTrace";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-processstoptrace
            /// </summary>
            public const string Win32_ProcessStopTrace = "Win32_ProcessStopTrace";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-processtrace
            /// </summary>
            public const string Win32_ProcessTrace = "Win32_ProcessTrace";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemconfigurationchangeevent
            /// </summary>
            public const string Win32_SystemConfigurationChangeEvent = "Win32_SystemConfigurationChangeEvent";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemtrace
            /// </summary>
            public const string Win32_SystemTrace = "Win32_SystemTrace";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-threadstarttrace
            /// </summary>
            public const string Win32_ThreadStartTrace = "Win32_ThreadStartTrace";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-threadstoptrace
            /// </summary>
            public const string Win32_ThreadStopTrace = "Win32_ThreadStopTrace";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-threadtrace
             /// </summary>
            public const string Win32_ThreadTrace = "Win32_ThreadTrace";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-volumechangeevent
            /// </summary>
            public const string Win32_VolumeChangeEvent = "Win32_VolumeChangeEvent";
        }
    }
}
