/*
 * Adds WMI class names for processes, process startup settings and threads to
 * OperatingSystemClasses.
 */
namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// Values equal the constant names. Win32_Process here is a different string from
        /// Win32_ProcessTrace in OperatingSystemEvents.
        /// </summary>
        public struct Processes
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-process
            /// </summary>
            public const string Win32_Process = "Win32_Process";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-processstartup
            /// </summary>
            public const string Win32_ProcessStartup = "Win32_ProcessStartup";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-thread
            /// </summary>
            public const string Win32_Thread = "Win32_Thread";
        }
    }
}
