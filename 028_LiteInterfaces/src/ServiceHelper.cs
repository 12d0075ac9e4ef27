using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;

namespace LiteInterfaces
{
    /// <summary>
    /// Looks up, reconfigures and removes Windows services: the service's registry entry, WMI
    /// (Win32_Service) and the service control manager.
    /// </summary>
    public static class ServiceHelper
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
        private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        private const uint DELETE = 0x10000;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeleteService(IntPtr hService);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);

        /// <summary>The service's command line as registered (ImagePath), or null when there is no such service.</summary>
        public static string GetServiceInstallPath(string servicename)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + servicename, false))
            {
                return key?.GetValue("ImagePath") as string;
            }
        }

        /// <summary>
        /// The executable of the service's command line: the quoted part, or the text up to the
        /// first ".exe" when it is not quoted.
        /// </summary>
        public static string GetExecutablePath(string servicename)
        {
            string path = GetServiceInstallPath(servicename);
            if (string.IsNullOrEmpty(path))
                return path;
            path = Environment.ExpandEnvironmentVariables(path.Trim());
            if (path.StartsWith("\""))
                return path.Substring(1, path.IndexOf('"', 1) - 1);
            int exe = path.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe < 0 ? path : path.Substring(0, exe + 4);
        }

        /// <summary>The arguments of the service's command line, after the executable.</summary>
        public static string GetArguments(string servicename)
        {
            string path = GetServiceInstallPath(servicename)?.Trim();
            string exe = GetExecutablePath(servicename);
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(exe))
                return string.Empty;
            path = Environment.ExpandEnvironmentVariables(path);
            int start = path.IndexOf(exe, StringComparison.OrdinalIgnoreCase) + exe.Length;
            return path.Substring(Math.Min(path.Length, start)).TrimStart('"').Trim();
        }

        /// <summary>The id of the process the service runs in, 0 when it is not running.</summary>
        public static int GetProcessID(string servicename)
        {
            using (ManagementObject service = GetService(servicename))
            {
                return Convert.ToInt32(service["ProcessId"]);
            }
        }

        /// <summary>Sets how the service starts: Automatic, Manual or Disabled.</summary>
        public static void SetStartMode(string servicename, ServiceStartMode mode)
        {
            using (ManagementObject service = GetService(servicename))
            {
                uint result = Convert.ToUInt32(service.InvokeMethod("ChangeStartMode", new object[] { mode.ToString() }));
                if (result != 0)
                    throw new InvalidOperationException($"Changing the start mode of \"{servicename}\" to {mode} failed with code {result}.");
            }
        }

        public static void DisableService(string servicename)
        {
            SetStartMode(servicename, ServiceStartMode.Disabled);
        }

        /// <summary>Ends the process the service runs in.</summary>
        public static void KillService(string servicename)
        {
            int pid = GetProcessID(servicename);
            if (pid > 0)
                Process.GetProcessById(pid).Kill();
        }

        /// <summary>
        /// Stops the service (ending its process when it does not stop within the time), deletes
        /// it from the service control manager and waits for it to disappear. True when it is gone
        /// within the time.
        /// </summary>
        public static bool UninstallService(string servicename, int timeoutseconds)
        {
            var timeout = TimeSpan.FromSeconds(timeoutseconds);
            using (var controller = new ServiceController(servicename))
            {
                if (controller.Status != ServiceControllerStatus.Stopped)
                {
                    try
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        KillService(servicename);
                    }
                }
            }
            return RemoveService(servicename, (int)timeout.TotalMilliseconds);
        }

        /// <summary>
        /// Deletes the service from the service control manager as it stands and waits up to the
        /// time for it to disappear. True when it is gone.
        /// </summary>
        public static bool RemoveService(string servicename, int timeoutmilliseconds)
        {
            IntPtr manager = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (manager == IntPtr.Zero)
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                IntPtr service = OpenService(manager, servicename, DELETE);
                if (service == IntPtr.Zero)
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    if (!DeleteService(service))
                        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(manager);
            }
            return WaitUntilRemoved(servicename, timeoutmilliseconds);
        }

        /// <summary>
        /// Uninstalls a .NET Framework service through its own installer (as InstallUtil /u does)
        /// with the given installer options, then waits up to a minute for it to disappear.
        /// </summary>
        public static bool UninstallService48(string servicename, string[] options)
        {
            string exe = GetExecutablePath(servicename);
            var arguments = (options ?? new string[0]).Concat(new[] { "/u", exe }).ToArray();
            ManagedInstallerClass.InstallHelper(arguments);
            return WaitUntilRemoved(servicename, 60000);
        }

        private static bool WaitUntilRemoved(string servicename, int timeoutmilliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutmilliseconds);
            do
            {
                if (!ServiceController.GetServices().Any(s => s.ServiceName.Equals(servicename, StringComparison.OrdinalIgnoreCase)))
                    return true;
                Thread.Sleep(250);
            }
            while (DateTime.Now < end);
            return false;
        }

        private static ManagementObject GetService(string servicename)
        {
            var service = new ManagementObject($"Win32_Service.Name='{servicename.Replace("'", "\\'")}'");
            service.Get();
            return service;
        }
    }
}
