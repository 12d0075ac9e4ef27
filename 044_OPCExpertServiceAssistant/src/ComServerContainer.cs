using System;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using LiteInterfaces;
using Microsoft.Win32;

namespace OPC_Expert_Service_Assistant
{
    /// <summary>
    /// A service that runs a COM "mimic" server: its command line ends with the server's CLSID
    /// ("exe" {guid}) and that CLSID is registered. The constructor throws for any other service.
    /// </summary>
    public class ComServerContainer
    {
        public string ServiceName { get; }
        public Guid ServerGuid { get; }
        public string ProgID { get; }

        public ComServerContainer(ServiceController controller)
        {
            ServiceName = controller.ServiceName;
            Match match = Regex.Match(ServiceHelper.GetServiceInstallPath(ServiceName) ?? string.Empty, @"\{[0-9A-Fa-f\-]{36}\}");
            if (!match.Success)
                throw new ArgumentException($"\"{ServiceName}\" names no COM server CLSID.");
            ServerGuid = Guid.Parse(match.Value);
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey($"CLSID\\{{{ServerGuid}}}", false))
            {
                if (key == null)
                    throw new ArgumentException($"The COM server {{{ServerGuid}}} of \"{ServiceName}\" is not registered.");
                using (RegistryKey progid = key.OpenSubKey("ProgId", false))
                {
                    ProgID = progid?.GetValue("") as string;
                }
            }
        }

        /// <summary>
        /// Stops and removes the service, then the server's registration (the CLSID, AppID and
        /// ProgID keys that installing it wrote).
        /// </summary>
        public bool Uninstall()
        {
            bool removed = ServiceHelper.UninstallService(ServiceName, 60);
            Registry.ClassesRoot.DeleteSubKeyTree($"CLSID\\{{{ServerGuid}}}", false);
            Registry.ClassesRoot.DeleteSubKeyTree($"AppID\\{{{ServerGuid}}}", false);
            if (!string.IsNullOrEmpty(ProgID))
                Registry.ClassesRoot.DeleteSubKeyTree(ProgID, false);
            return removed;
        }
    }
}
