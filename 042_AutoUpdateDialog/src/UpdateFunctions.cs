using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;
using CommonInterfaces;

namespace Auto_Update_Dialog
{
    /// <summary>
    /// Service, process and file helpers of the update: finding, stopping, disabling and
    /// uninstalling the OPC Expert services, ending OPC Expert processes, and the log path.
    /// </summary>
    static class UpdateFunctions
    {
        /// <summary>
        /// Service names of the suite: the OPC Expert services and the SelvaRo plug-in servers.
        /// </summary>
        static bool IsExpertServiceName(string name)
        {
            return name.StartsWith("OPC Expert") || name.StartsWith("SelvaRo OPC");
        }

        /// <summary>
        /// The installed OPC Expert services. None where the service manager can't be read.
        /// </summary>
        public static IEnumerable<ServiceController> GetExpertControllers()
        {
            try
            {
                return ServiceController.GetServices().Where(s => IsExpertServiceName(s.ServiceName)).ToList();
            }
            catch (Exception ex)
            {
                AutoUpdateDialog.WriteLog("Could not read the installed services: {0}", ex.Message);
                return new List<ServiceController>();
            }
        }

        /// <summary>
        /// The services whose executable runs as the named process.
        /// </summary>
        public static IEnumerable<ServiceController> GetServiceControllers(string process_name)
        {
            return GetExpertControllers().Where(s => string.Equals(Path.GetFileNameWithoutExtension(GetServiceInstallPath(s.ServiceName)), process_name, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public static bool ServiceInstalled(string service_name)
        {
            try
            {
                return ServiceController.GetServices().Any(s => s.ServiceName == service_name);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetServiceInstallPath(string service_name) => Interfaces.GetServiceInstallPath(service_name);

        /// <summary>
        /// Stops the service and waits for it; true when it reports stopped.
        /// </summary>
        public static bool StopService(ServiceController service)
        {
            Interfaces.StopService(service, 30000);
            service.Refresh();
            return service.Status == ServiceControllerStatus.Stopped;
        }

        public static bool StopService(string service_name)
        {
            using (var service = new ServiceController(service_name))
                return StopService(service);
        }

        /// <summary>
        /// The running process of the service, found through its process id in Win32_Service.
        /// </summary>
        public static Process GetProcessByService(ServiceController service)
        {
            int pid = GetServiceProcessId(service.ServiceName);
            if (pid <= 0)
                return null;
            try
            {
                return Process.GetProcessById(pid);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        static int GetServiceProcessId(string service_name)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT ProcessId FROM Win32_Service WHERE Name = '" + service_name.Replace("'", "\\'") + "'"))
            {
                foreach (ManagementObject service in searcher.Get())
                    return Convert.ToInt32(service["ProcessId"]);
            }
            return 0;
        }

        /// <summary>
        /// True when the process with this id is the process of a service.
        /// </summary>
        public static bool IsService(int process_id)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Service WHERE ProcessId = " + process_id))
                return searcher.Get().Count > 0;
        }

        /// <summary>
        /// Ends the service's process; true when the service is stopped afterwards.
        /// </summary>
        public static bool KillService(string service_name)
        {
            using (var service = new ServiceController(service_name))
            {
                Process process = GetProcessByService(service);
                if (process != null && !KillSingleProcess(process))
                    return false;
                service.Refresh();
                return service.Status == ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Removes the service from the service manager, logging the installer's steps to log_path.
        /// True when it is no longer installed.
        /// </summary>
        public static bool UninstallService(ServiceController service, string log_path)
        {
            string name = service.ServiceName;
            try
            {
                using (var installer = new ServiceInstaller())
                {
                    installer.Context = new InstallContext(log_path, null);
                    installer.ServiceName = name;
                    installer.Uninstall(null);
                }
            }
            catch (Exception ex)
            {
                AutoUpdateDialog.WriteLog("Uninstalling service \"{0}\" failed: {1}", name, ex.Message);
            }
            return !ServiceInstalled(name);
        }

        /// <summary>
        /// Sets the service's start type to disabled, so it is not started again.
        /// </summary>
        public static bool DisableService(ServiceController service)
        {
            string key = @"SYSTEM\CurrentControlSet\Services\" + service.ServiceName;
            using (RegistryKey service_key = Registry.LocalMachine.OpenSubKey(key, true))
            {
                if (service_key == null)
                    return false;
                service_key.SetValue("Start", (int)ServiceStartMode.Disabled, RegistryValueKind.DWord);
                return (int)service_key.GetValue("Start") == (int)ServiceStartMode.Disabled;
            }
        }

        public static IEnumerable<Process> GetExpertProcesses() => Interfaces.GetExpertProcesses();

        public static IEnumerable<Process> GetRunningProcesses(string process_name, bool exact) => Interfaces.GetRunningProcesses(process_name, exact);

        /// <summary>
        /// Ends the process and waits for it; true when it has exited.
        /// </summary>
        public static bool KillSingleProcess(Process process)
        {
            if (process == null)
                return false;
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
                return process.HasExited;
            }
            catch (Exception ex)
            {
                AutoUpdateDialog.WriteLog("Could not end process {0}: {1}", process.Id, ex.Message);
                return false;
            }
        }

        public static bool KillSingleProcess(int process_id)
        {
            try
            {
                return KillSingleProcess(Process.GetProcessById(process_id));
            }
            catch (ArgumentException)
            {
                // No process with this id: it has already ended.
                return true;
            }
        }

        /// <summary>
        /// Ends every process of that name; true when none is left running.
        /// </summary>
        public static bool KillSingleProcess(string process_name)
        {
            bool all = true;
            foreach (Process process in Process.GetProcessesByName(process_name))
                all &= KillSingleProcess(process);
            return all;
        }

        /// <summary>
        /// Marks the file to run as administrator for all users (the compatibility layer
        /// RUNASADMIN). True when the flag is set.
        /// </summary>
        public static bool SetRunAsAdministrator(string file_path)
        {
            const string layers = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(layers))
            {
                key.SetValue(file_path, "~ RUNASADMIN");
                return key.GetValue(file_path) as string == "~ RUNASADMIN";
            }
        }

        public static string GetCommonDesktopFolder() => Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);

        /// <summary>
        /// The path of the file name in the given folders below this program's folder.
        /// </summary>
        public static string CreateLogPath(string file_name, string[] folders)
        {
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (string folder in folders)
                directory = Path.Combine(directory, folder);
            return Path.Combine(directory, file_name);
        }
    }
}
