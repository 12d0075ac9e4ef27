using System;

namespace LiteInterfaces
{
    /// <summary>
    /// Gathers the MQTT broker plug-in's fixed identity: display and service names, COM GUID and
    /// ProgID, description, TCP port, DLL name, URL end path and directory name.
    /// </summary>
    public static class ExpertMqttBrokerServer
    {
        public const String UserFriendlyName = "MQTT Broker";
        public const String ServiceName = "OPC Expert MQTT UA Broker";
        public const String GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200716000000";
        public const String ProgID = "OPC.Expert.Mqtt.Broker";
        public const String Description = "OPC Expert MQTT DA Broker";
        public const int Port = 57897;
        public const String DllName = "MQTT Broker Plugin.dll";
        public const string EndPathURL = "MQTTBroker";
        public const string Directory = "OPC Expert MQTT Broker";
    }
}
