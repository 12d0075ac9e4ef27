/*
 * Lists the property names of the base WMI service class as string constants whose values equal
 * their names. The class derives from CIM_Service, and Win32_Service extends it with more names.
 */
namespace LiteInterfaces.Win32Provider
{
    /// <summary>
    /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-baseservice?redirectedfrom=MSDN
    /// </summary>
    public class Win32_BaseService : CIM_Service
    {
        public const string AcceptPause = "AcceptPause";
        public const string AcceptStop = "AcceptStop";
        public const string DesktopInteract = "DesktopInteract";
        public const string DisplayName = "DisplayName";
        public const string ErrorControl = "ErrorControl";
        public const string ExitCode = "ExitCode";
        public const string PathName = "PathName";
        public const string ServiceSpecificExitCode = "ServiceSpecificExitCode";
        public const string ServiceType = "ServiceType";
        public const string StartName = "StartName";

        /// <summary>
        /// State yields "State". As with every constant here, only the property name is stored,
        /// never a property value.
        /// </summary>
        public const string State = "State";
        public const string TagId = "TagId";
    }
}
