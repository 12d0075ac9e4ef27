/*
 * Adds the registry WMI class name to OperatingSystemClasses. Within that class, the name Registry
 * refers to this struct rather than Microsoft.Win32.Registry.
 */
namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        public struct Registry
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-registry
            /// </summary>
            public const string Win32_Registry = "Win32_Registry";
        }
    }
}
