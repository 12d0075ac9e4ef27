/*
 * Holds the COM registration identity of the classic server and the actions it can describe.
 */
using System;

namespace LiteInterfaces
{
    public static class ExpertComServer
    {
        public const String GUID = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000";
        public const String ProgID = "OPC.Expert.Classic.Server";
        public const String Description = "OPC Expert Classic Server";
    }

    public enum ExpertDescribedActions
    {
        /// <summary>
        /// Unknown comes first and so has the value zero, which is the default for an unset field
        /// of this enum.
        /// </summary>
        Unknown,
        Browse,
        Connect,
        Disconnect,
        Install,
        Read,
        Poll,
        Write,
        StartMonitoring,
        StopMonitoring,
        Subscribe,
        Unsubscribe,
        Uninstall,
    };
}
