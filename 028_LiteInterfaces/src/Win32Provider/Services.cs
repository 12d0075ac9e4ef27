/*
 * Adds the WMI class names for base services and for services to OperatingSystemClasses.
 */
namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/wmisdk/operating-system-classes
        /// </summary>
        public struct Services
        {
            /// <summary>
            /// Inside Services this name means the constant, which hides the Win32_BaseService
            /// class of this namespace.
            /// </summary>
            public const string Win32_BaseService = "Win32_BaseService";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-service
            /// </summary>
            public const string Win32_Service = "Win32_Service";
        }
    }
}
