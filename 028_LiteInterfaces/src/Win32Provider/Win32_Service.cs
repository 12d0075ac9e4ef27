/*
 * Adds four service property names. The names inherited from Win32_BaseService can also be read
 * through Win32_Service, for example Win32_Service.State.
 */
namespace LiteInterfaces.Win32Provider
{
    /// <summary>
    /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-service
    /// </summary>
    public class Win32_Service : Win32_BaseService
    {
        public const string CheckPoint = "CheckPoint";
        public const string DelayedAutoStart = "DelayedAutoStart";
        public const string ProcessId = "ProcessId";
        public const string WaitHint = "WaitHint";
    }
}
