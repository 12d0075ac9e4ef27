/*
 * Gathers the file server plug-in's fixed identity: display and service names, COM GUID and
 * ProgID, DLL name, URL end path, TCP port and directory name.
 */
using System;

namespace LiteInterfaces
{
    public static class ExpertFileComServer
    {
        public const String UserFriendlyName = "File Server";
        public const String ServiceName = "OPC Expert File UA Server";
        public const String GUID = "AAAAAAAA-BBBB-CCCC-DDDD-200714000000";
        public const String ProgID = "OPC.Expert.File.Server";
        public const String Description = "OPC Expert File DA Server";
        public const String DllName = "OPC Expert File Server Plugin.dll";
        public const String EndPathURL = "FileServer";
        /// <summary>
        /// These are const, so their values are copied into every referencing assembly and take
        /// effect there only after it is rebuilt.
        /// </summary>
        public const int Port = 57895;
        public const string Directory = "OPC Expert File Server";
    }
}
