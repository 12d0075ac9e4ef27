namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/windows-event-log-classes
        /// </summary>
        public struct WindowsEventLog
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-nteventlogfile
            /// </summary>
            public const string Win32_NTEventlogFile = "Win32_NTEventlogFile";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-ntlogevent
            /// </summary>
            public const string Win32_NTLogEvent = "Win32_NTLogEvent";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-ntlogeventcomputer
            /// </summary>
            public const string Win32_NTLogEventComputer = "Win32_NTLogEventComputer";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-ntlogeventlog
            /// </summary>
            public const string Win32_NTLogEventLog = "Win32_NTLogEventLog";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-ntlogeventuser
            /// </summary>
            public const string Win32_NTLogEventUser = "Win32_NTLogEventUser";
        }
    }
}
