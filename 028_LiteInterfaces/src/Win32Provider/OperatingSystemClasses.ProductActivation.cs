/*
 * Groups the WMI class names for Windows product activation as constants on
 * OperatingSystemClasses, for use wherever a class name string is needed.
 */
namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/windows-product-activation
        /// </summary>
        public struct WindowsProductActivation
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-computersystemwindowsproductactivationsetting
            /// </summary>
            public const string Win32_ComputerSystemWindowsProductActivationSetting = "Win32_ComputerSystemWindowsProductActivationSetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-proxy
            /// </summary>
            public const string Win32_Proxy = "Win32_Proxy";
            /// <summary>
            /// Like every constant in this group, its value is exactly its own name.
            /// </summary>
            public const string Win32_WindowsProductActivation = "Win32_WindowsProductActivation";
        }
    }
}
