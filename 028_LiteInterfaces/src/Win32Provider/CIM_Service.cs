namespace LiteInterfaces.Win32Provider
{
    /// <summary>
    /// Property names of the WMI class CIM_Service, the base of Win32_BaseService.
    /// </summary>
    public class CIM_Service
    {
        public const string Caption = "Caption";
        public const string CreationClassName = "CreationClassName";
        public const string Description = "Description";
        public const string InstallDate = "InstallDate";
        public const string Name = "Name";
        public const string Started = "Started";
        public const string StartMode = "StartMode";
        public const string Status = "Status";
        public const string SystemCreationClassName = "SystemCreationClassName";
        public const string SystemName = "SystemName";
    }
}
