namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/wmisdk/operating-system-classes
        /// </summary>
        public struct Security
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-accountsid
            /// </summary>
            public const string Win32_AccountSID = "Win32_AccountSID";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-ace
            /// </summary>
            public const string Win32_ACE = "Win32_ACE";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalfileaccess
            /// </summary>
            public const string Win32_LogicalFileAccess = "Win32_LogicalFileAccess";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalfileauditing
            /// </summary>
            public const string Win32_LogicalFileAuditing = "Win32_LogicalFileAuditing";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalfilegroup
            /// </summary>
            public const string Win32_LogicalFileGroup = "Win32_LogicalFileGroup";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalfileowner
            /// </summary>
            public const string Win32_LogicalFileOwner = "Win32_LogicalFileOwner";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalfilesecuritysetting
            /// </summary>
            public const string Win32_LogicalFileSecuritySetting = "Win32_LogicalFileSecuritySetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalshareaccess
            /// </summary>
            public const string Win32_LogicalShareAccess = "Win32_LogicalShareAccess";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalshareauditing
            /// </summary>
            public const string Win32_LogicalShareAuditing = "Win32_LogicalShareAuditing";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicalsharesecuritysetting
            /// </summary>
            public const string Win32_LogicalShareSecuritySetting = "Win32_LogicalShareSecuritySetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-privilegesstatus
            /// </summary>
            public const string Win32_PrivilegesStatus = "Win32_PrivilegesStatus";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-securitydescriptor
            /// </summary>
            public const string Win32_SecurityDescriptor = "Win32_SecurityDescriptor";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-securitysetting
            /// </summary>
            public const string Win32_SecuritySetting = "Win32_SecuritySetting";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-securitysettingaccess
            /// </summary>
            public const string Win32_SecuritySettingAccess = "Win32_SecuritySettingAccess";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-securitysettingauditing
            /// </summary>
            public const string Win32_SecuritySettingAuditing = "Win32_SecuritySettingAuditing";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-securitysettinggroup
            /// </summary>
            public const string Win32_SecuritySettingGroup = "Win32_SecuritySettingGroup";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-securitysettingoflogicalfile
            /// </summary>
            public const string Win32_SecuritySettingOfLogicalFile = "Win32_SecuritySettingOfLogicalFile";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-securitysettingoflogicalshare
            /// </summary>
            public const string Win32_SecuritySettingOfLogicalShare = "Win32_SecuritySettingOfLogicalShare";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-securitysettingofobject
            /// </summary>
            public const string Win32_SecuritySettingOfObject = "Win32_SecuritySettingOfObject";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-securitysettingowner
            /// </summary>
            public const string Win32_SecuritySettingOwner = "Win32_SecuritySettingOwner";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-sid
            /// </summary>
            public const string Win32_SID = "Win32_SID";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-trustee
            /// </summary>
            public const string Win32_Trustee = "Win32_Trustee";
        }
    }
}
