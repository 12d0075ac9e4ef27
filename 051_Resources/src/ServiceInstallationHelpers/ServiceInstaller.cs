using System;
using System.Runtime.InteropServices;
using Debugging;

namespace Resources.ServiceInstallationHelpers
{
    /// <summary>
    /// Installs and removes Windows services through the service control manager (advapi32),
    /// with the access, type, error-control and start values of this namespace.
    /// </summary>
    public static class ServiceInstaller
    {
        private const uint ScManagerAllAccess = 0xF003F;
        private const int ServiceConfigDescription = 1;
        private const int ServiceConfigFailureActions = 2;
        private const int ScActionRestart = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVICE_DESCRIPTION
        {
            public string lpDescription;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVICE_FAILURE_ACTIONS
        {
            public int dwResetPeriod;
            public string lpRebootMsg;
            public string lpCommand;
            public int cActions;
            public IntPtr lpsaActions;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint access);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, ServiceAccess access,
            ServiceType serviceType, StartMode startType, ServiceError errorControl, string binaryPathName, string loadOrderGroup,
            IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(IntPtr scManager, string serviceName, ServiceAccess access);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig2(IntPtr service, int infoLevel, ref SERVICE_DESCRIPTION info);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig2(IntPtr service, int infoLevel, ref SERVICE_FAILURE_ACTIONS info);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool StartService(IntPtr service, int numArgs, string[] args);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);

        public static bool InstallService(string commandline, string serviceName, string displayName, string description, StartMode startMode, ref bool start)
        {
            return InstallService(commandline, serviceName, displayName, description, startMode, null, null, ref start);
        }

        /// <summary>
        /// Creates the service (an existing one of that name is kept) running commandline under
        /// account (null: LocalSystem). With start set the service is started, and start tells
        /// afterwards whether it did start.
        /// </summary>
        public static bool InstallService(string commandline, string serviceName, string displayName, string description, StartMode startMode, string account, string password, ref bool start)
        {
            IntPtr scm = OpenSCManager(null, null, ScManagerAllAccess);
            if (scm == IntPtr.Zero)
            {
                LogTrace.WriteError("Could not open the service control manager to install " + serviceName + ", error " + Marshal.GetLastWin32Error());
                return false;
            }
            try
            {
                IntPtr service = OpenService(scm, serviceName, ServiceAccess.AllAccess);
                if (service == IntPtr.Zero)
                    service = CreateService(scm, serviceName, displayName, ServiceAccess.AllAccess, ServiceType.OwnProcess, startMode,
                        ServiceError.ErrorNormal, commandline, null, IntPtr.Zero, null, account, password);
                if (service == IntPtr.Zero)
                {
                    LogTrace.WriteError("Could not install the service " + serviceName + ", error " + Marshal.GetLastWin32Error());
                    return false;
                }
                try
                {
                    if (!string.IsNullOrEmpty(description))
                    {
                        var info = new SERVICE_DESCRIPTION { lpDescription = description };
                        ChangeServiceConfig2(service, ServiceConfigDescription, ref info);
                    }
                    // The host ends itself to take new settings or to restart (013 ServerSettingsInterface): the service
                    // manager starts it again (an SC_ACTION of type restart, 1 s after; the count is reset after a day).
                    IntPtr actions = Marshal.AllocHGlobal(8);
                    try
                    {
                        Marshal.WriteInt32(actions, 0, ScActionRestart);
                        Marshal.WriteInt32(actions, 4, 1000);
                        var failure = new SERVICE_FAILURE_ACTIONS { dwResetPeriod = 86400, cActions = 1, lpsaActions = actions };
                        ChangeServiceConfig2(service, ServiceConfigFailureActions, ref failure);
                    }
                    finally { Marshal.FreeHGlobal(actions); }
                    if (start) start = StartService(service, 0, null);
                    return true;
                }
                finally { CloseServiceHandle(service); }
            }
            finally { CloseServiceHandle(scm); }
        }

        /// <summary>
        /// Marks the service for deletion (it goes when it has stopped).
        /// </summary>
        public static bool UnInstallService(string serviceName)
        {
            IntPtr scm = OpenSCManager(null, null, ScManagerAllAccess);
            if (scm == IntPtr.Zero) return false;
            try
            {
                IntPtr service = OpenService(scm, serviceName, ServiceAccess.AllAccess);
                if (service == IntPtr.Zero) return false;
                try { return DeleteService(service); }
                finally { CloseServiceHandle(service); }
            }
            finally { CloseServiceHandle(scm); }
        }
    }
}
