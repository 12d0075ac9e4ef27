namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/computer-systemhardware-and-operating-system-classes
        /// </summary>
        public struct Users
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-account
            /// </summary>
            public const string Win32_Account = "Win32_Account";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-group
            /// </summary>
            public const string Win32_Group = "Win32_Group";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-groupindomain
            /// </summary>
            public const string Win32_GroupInDomain = "Win32_GroupInDomain";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-groupuser
            /// </summary>
            public const string Win32_GroupUser = "Win32_GroupUser";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logonsession
            /// </summary>
            public const string Win32_LogonSession = "Win32_LogonSession";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logonsessionmappeddisk
            /// </summary>
            public const string Win32_LogonSessionMappedDisk = "Win32_LogonSessionMappedDisk";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-networkloginprofile
            /// </summary>
            public const string Win32_NetworkLoginProfile = "Win32_NetworkLoginProfile";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-systemaccount
            /// </summary>
            public const string Win32_SystemAccount = "Win32_SystemAccount";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-useraccount
            /// </summary>
            public const string Win32_UserAccount = "Win32_UserAccount";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-userindomain
            /// </summary>
            public const string Win32_UserInDomain = "Win32_UserInDomain";
        }
    }
}
