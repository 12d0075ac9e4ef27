namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {

        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/wmisdk/shares
        /// </summary>
        public struct Shares
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-dfsnode
            /// </summary>
            public const string Win32_DFSNode = "Win32_DFSNode";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-dfsnodetarget
            /// </summary>
            public const string Win32_DFSNodeTarget = "Win32_DFSNodeTarget";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-dfstarget
            /// </summary>
            public const string Win32_DFSTarget = "Win32_DFSTarget";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-serverconnection
            /// </summary>
            public const string Win32_ServerConnection = "Win32_ServerConnection";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-serversession
            /// </summary>
            public const string Win32_ServerSession = "Win32_ServerSession";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-shareconnection
            /// </summary>
            public const string Win32_ConnectionShare = "Win32_ConnectionShare";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-sharedprinter
            /// </summary>
            public const string Win32_PrinterShare = "Win32_PrinterShare";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-sessionconnection
            /// </summary>
            public const string Win32_SessionConnection = "Win32_SessionConnection";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-sessionprocess
            /// </summary>
            public const string Win32_SessionProcess = "Win32_SessionProcess";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-sharetodirectory
            /// </summary>
            public const string Win32_ShareToDirectory = "Win32_ShareToDirectory";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-share
            /// </summary>
            public const string Win32_Share = "Win32_Share";
        }
    }
}
