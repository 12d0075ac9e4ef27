namespace LiteInterfaces.Win32Provider
{
    public partial class OperatingSystemClasses
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/networking-win32-wmi-provider
        /// </summary>
        public struct Networking
        {
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-activeroute
            /// </summary>
            public const string Win32_ActiveRoute = "Win32_ActiveRoute";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-ip4persistedroutetable
            /// </summary>
            public const string Win32_IP4PersistedRouteTable = "Win32_IP4PersistedRouteTable";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-ip4routetable
            /// </summary>
            public const string Win32_IP4RouteTable = "Win32_IP4RouteTable";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-ip4routetableevent
            /// </summary>
            public const string Win32_IP4RouteTableEvent = "Win32_IP4RouteTableEvent";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-networkclient
            /// </summary>
            public const string Win32_NetworkClient = "Win32_NetworkClient";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-networkconnection
            /// </summary>
            public const string Win32_NetworkConnection = "Win32_NetworkConnection";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-networkprotocol
            /// </summary>
            public const string Win32_NetworkProtocol = "Win32_NetworkProtocol";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-ntdomain
            /// </summary>
            public const string Win32_NTDomain = "Win32_NTDomain";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-pingstatus
            /// </summary>
            public const string Win32_PingStatus = "Win32_PingStatus";
            /// <summary>
            /// https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-protocolbinding
            /// </summary>
            public const string Win32_ProtocolBinding = "Win32_ProtocolBinding";
        }
    }
}
