using System;

namespace LiteInterfaces
{
    /// <summary>
    /// Gathers the performance monitor server's fixed identity: display and service names, COM GUID
    /// and ProgID, description, URL end path, TCP port and directory name.
    /// </summary>
    public static class ExpertPerfMonComServer
    {
        public const String UserFriendlyName = "PerfMon Server";
        public const String ServiceName = "OPC Expert PerfMon Server";
        public const String GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200715000000";
        public const String ProgID = "OPC.Expert.PerformanceMonitor.Server";
        public const String Description = "OPC Expert Performance Monitor DA Server";
        public const String EndPathURL = "PerformanceMonitor";
        public const int Port = 57894;
        public const String Directory = "OPC Expert PerfMon Server";
    }
}
