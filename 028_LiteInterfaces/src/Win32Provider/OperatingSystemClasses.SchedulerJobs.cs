namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/scheduler-jobs-wmi-classes
        /// </summary>
        public struct SchedulerJobs
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-currenttime
            /// </summary>
            public const string Win32_CurrentTime = "Win32_CurrentTime";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-scheduledjob
            /// </summary>
            public const string Win32_ScheduledJob = "Win32_ScheduledJob";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-localtime
            /// </summary>
            public const string Win32_LocalTime = "Win32_LocalTime";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-utctime
            /// </summary>
            public const string Win32_UTCTime = "Win32_UTCTime";
        }
    }
}
