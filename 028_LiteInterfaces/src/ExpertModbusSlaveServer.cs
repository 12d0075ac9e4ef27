using System;

namespace LiteInterfaces
{
    /// <summary>
    /// Gathers the Modbus slave plug-in's fixed identity: display and service names, COM GUID and
    /// ProgID, DLL name, TCP port, URL end path and folder names.
    /// </summary>
    public static class ExpertModbusSlaveServer
    {
        public const String UserFriendlyName = "Modbus Slave";
        public const String ServiceName = "OPC Expert Modbus Slave UA Server";
        public const String GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200724000000";
        public const String ProgID = "OPC.Expert.Modbus.Slave.Server";
        public const String Description = "OPC Expert Modbus Slave DA Server";
        public const String DllName = "OPC Expert Modbus Slave Plugin Server.dll";
        public const int Port = 57902;
        public const String EndPathURL = "ModbusSlaveServer";
        /// <summary>
        /// ServiceDirectory and Directory hold the same text, so either yields the same folder
        /// name.
        /// </summary>
        public const String ServiceDirectory = "OPC Expert Modbus Slave Server";
        public const string Directory = "OPC Expert Modbus Slave Server";
    }
}
