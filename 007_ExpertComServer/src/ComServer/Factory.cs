using Licensing;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace ComServer
{
    /// <summary>
    /// This class represents the COM Class Factory
    /// </summary>
    public class MyClassFactory : CommonInterfaces.Utilities.IClassFactory, IDisposable
    {
        private const int CLASS_E_NOTLICENSED = unchecked((int)0x80040112);
        private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>
        /// The current Connections
        /// </summary>
        private Dictionary<Server, IntPtr> ServerList = new Dictionary<Server, IntPtr>();
        private string[] m_args;
        private object m_lock = new object();
        private DateTime m_lastconnecttime = System.DateTime.Now;
        private TimeSpan m_Waitbetweenconnections = new TimeSpan(0, 0, 2);
        private Debugging.LogTracker logger;
        /// <summary>
        /// Four hours, expressed as 14,400,000 milliseconds, is the demo period passed to the
        /// licence manager.
        /// </summary>
        private static int m_iDemoTimeOut = (int)TimeSpan.FromHours(4).TotalMilliseconds;
        private bool LicenseExpired = false;

        /// <summary>
        /// Creates a new instance of a COM Client Driver.
        /// </summary>
        public MyClassFactory(string[] args)
        {
            m_args = args;
            Resources.InterProcess.CriticalSettingsConfiguration configsettings = OpenConfigurationFile();
            LoadAndInitializeLicensing(configsettings);

            // Licensing is fully set up before this check, because LoadAndInitializeLicensing runs
            // first in the constructor.
            if (LicenseManagerStatic.Licensed)
                Debugging.LogTrace.WriteInfo("The COM server is fully licensed.");
            else
                Debugging.LogTrace.WriteWarning("The COM server is not licensed.  Currently running in demo mode.");

            Debugging.LogTrace.WriteInfo("Started with arguments: " + m_args.Length);
            foreach (var s in args)
            {
                Debugging.LogTrace.WriteInfo(s);
            }
        }
        private void LoadAndInitializeLicensing(Resources.InterProcess.CriticalSettingsConfiguration configsettings)
        {
            // First Get the key from this computer -- This way we potentially will get a new key:
            LicenseManager.InformationPack info = new LicenseManager.InformationPack();
            // Registry values take precedence. The configuration file is consulted only when the
            // registry gives no licence key.
            using (Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OPC Expert"))
            {
                if (root is not null)
                {

                    // GetValue("") reads the key's default (unnamed) value.
                    info.LicenseKey = root.GetValue("")?.ToString();
                    info.Name = root.GetValue("Name")?.ToString();
                    info.Company = root.GetValue("CompanyName")?.ToString();
                    info.Email = root.GetValue("Email")?.ToString();
                    info.Phone = root.GetValue("Phone")?.ToString();
                    info.OPCEx = root.GetValue("OPCEx")?.ToString();
                }
            }
            //If the local registry did not have the info.LicenseKey, then try global:
            if (string.IsNullOrEmpty(info.LicenseKey))
            {
                if (!string.IsNullOrEmpty(configsettings.LicenceKey))
                    info.LicenseKey = configsettings.LicenceKey;
                if (!string.IsNullOrEmpty(configsettings.Company))
                    info.Company = configsettings.Company;
                if (!string.IsNullOrEmpty(configsettings.Email))
                    info.Email = configsettings.Email;
                if (!string.IsNullOrEmpty(configsettings.Phone))
                    info.Phone = configsettings.Phone;
                if (!string.IsNullOrEmpty(configsettings.Name))
                    info.Name = configsettings.Name;
            }

            // OPCEx and its location come from the configuration file whenever they are set there,
            // whatever the registry holds.
            if (!string.IsNullOrEmpty(configsettings.OPCEx))
                info.OPCEx = configsettings.OPCEx;
            if (!string.IsNullOrEmpty(configsettings.OPCExLocation))
                info.OPCExLocation = configsettings.OPCExLocation;

            // Both handlers are attached before Initialize, so events raised during initialization
            // are not missed.
            LicenseManagerStatic.DemoExpired += DemoExpired;
            LicenseManagerStatic.KeyChanged += LicenseKey_Changed;
            LicenseManagerStatic.Initialize(m_iDemoTimeOut, info, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);

        }
        private Resources.InterProcess.CriticalSettingsConfiguration OpenConfigurationFile()
        {
            string ExpertFolderPath = ExpertComServer.Cache.ExpertLocation;
            string ConfigurationFilePath = System.IO.Path.Combine(ExpertFolderPath, "Settings", "Expert Configuration.xml");
            Resources.InterProcess.CriticalSettingsConfiguration configsettings = Resources.InterProcess.ExpertConfiguration.LoadFromFile(ConfigurationFilePath, true).Settings;

            return configsettings;
        }
        private void DemoExpired(object sender, EventArgs e)
        {
            //This is unlikley, but if the demo expires while the context is connected
            // this could get a little ugly.
            if (LicenseExpired == false)
            {
                // Entries are not removed here, unlike in Serv_ServerShutdown. The dictionary is
                // therefore left holding disposed servers, and it must not be modified while this
                // loop runs.
                foreach (var kv in ServerList)
                {
                    Server server = kv.Key;
                    IntPtr ptr = kv.Value;
                    try
                    {
                        ReleaseInstance(ref server, ref ptr);
                    }
                    catch (Exception) { }
                }
            }

            LicenseExpired = true;
        }

        private void LicenseKey_Changed(object sender, LicenseManager.InformationPack newkey)
        {
            if (logger != null)
            {
                logger.WriteWarning("The licensing key has been updated.  This could cause a potential licensing issue for the COM server");
                logger.WriteWarning("It is recommended to run OPC Expert on this computer and make sure the licensing is activated and then restart the COM server");
            }
        }


        /// <summary>
        /// Try to Create an Instance of an object.
        /// </summary>
        /// <param name="pUnkOuter">IUnknown of the controlling object</param>
        /// <param name="riid">Reference to the interface to be returned. </param>
        /// <param name="ppvObject">On success, will contain a reference 
        /// to the desired interface.</param>
        /// <returns>0 upon success; errors are raised as COM exceptions.</returns>
        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid,
                                  out IntPtr ppvObject)
        {

            // Holding the lock for the whole call, including the sleep, serializes connections so
            // that no two start within m_Waitbetweenconnections. A caller that arrives 0.5 seconds
            // after the last success waits about 1.5 more seconds, in 500 ms steps.
            lock (m_lock)
            {
                // Throttle Connections:
                while (System.DateTime.Now.Subtract(m_lastconnecttime) < m_Waitbetweenconnections)
                    Thread.Sleep(500);


                // the ContextID is created per connection:
                string logFolder = Debugging.LogTrace.FolderName;
                // This keeps the first 8 characters of a GUID string, which are hex digits before
                // the first hyphen. The value serves both as the logger name and as the Server
                // context.
                string contextID = System.Guid.NewGuid().ToString().Substring(0, 8); // Creating a unique 8 character hash for this connection.
                // The shared logger field is replaced on each connection. LicenseKey_Changed then
                // writes to whichever connection's log was created last.
                logger = Logging.LogManager.GetLogger(contextID);
                logger.Initialize(logFolder, contextID);

                logger.WriteMethodLog(true, "CreateInstance(IntPtr pUnkOuter, ref Guid riid,out IntPtr ppvObject)");
                // Once the demo has expired, every later request fails with CLASS_E_NOTLICENSED
                // before any Server is created.
                if (LicenseExpired)
                {
                    logger.WriteError("The license has expired for the OPC Expert Classic Server. To continue using the server, please contact Fabrikam Automation Group");
                    ppvObject = IntPtr.Zero;
                    Marshal.ThrowExceptionForHR(CLASS_E_NOTLICENSED);
                }
                else
                {
                    //Query the username
                    IntPtr iidentity = default, iprivates = default, pServerName = default, pAuthInfo = default, pszUserName = default;
                    IntPtr sbUserName = default;
                    // This value is only a placeholder. CoQueryClientBlanket overwrites it through
                    // the out parameter before anything reads it.
                    IntPtr AccessToken = new IntPtr(4);
                    try
                    {
                        // Querying the caller's identity serves only to log the user name. A
                        // nonzero result or any exception is logged or swallowed, and object
                        // creation still goes ahead.
                        int res = CommonInterfaces.Utilities.ComAPI.CoQueryClientBlanket(out iidentity, out iprivates, out sbUserName,
                                                                                         out pServerName, out pAuthInfo,
                                                                                         out pszUserName, out AccessToken);
                        if (res == 0)
                        {
                            if (pszUserName != IntPtr.Zero)
                            {
                                string appUserName = Marshal.PtrToStringAuto(pszUserName);
                                logger.WriteInfo("User connecting to the OPC Expert Classic server is: " + appUserName);
                            }
                            
                            //Release the references to all of these.
                            if (iidentity != IntPtr.Zero) Marshal.Release(iidentity);
                            if (iprivates != IntPtr.Zero) Marshal.Release(iprivates);
                            if (pServerName != IntPtr.Zero) Marshal.Release(pServerName);
                            if (pAuthInfo != IntPtr.Zero) Marshal.Release(pAuthInfo);
                            if (pszUserName != IntPtr.Zero) Marshal.Release(pszUserName);
                            if (AccessToken != IntPtr.Zero) Marshal.Release(AccessToken);
                        }
                        else
                        {
                            logger.WriteError("An error occurred querying the client blanket: " + res.ToString());
                            logger.WriteError("Last Win32 error: " + Marshal.GetLastWin32Error().ToString());
                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {

                    }

                    // The out parameter must be assigned before any ThrowExceptionForHR call,
                    // because the compiler requires it on every path.
                    ppvObject = IntPtr.Zero;
                    // Aggregation is rejected, so a non-null outer IUnknown always fails with
                    // CLASS_E_NOAGGREGATION.
                    if (pUnkOuter != IntPtr.Zero)
                        Marshal.ThrowExceptionForHR(CLASS_E_NOAGGREGATION);

                    // Only this interface ID or IUnknown is accepted. In both cases the pointer
                    // handed back is the IOPCServer interface of the new Server.
                    if (riid == new Guid("e88d15a5-0510-4115-9aee-a8421c96decb")
                        || riid == CommonInterfaces.Utilities.ComAPI.guidIUnknown)
                    {
                        try
                        {
                            Server serv = new Server(contextID, m_args);
                            serv.ServerShutdown += Serv_ServerShutdown;
                            ppvObject = Marshal.GetComInterfaceForObject(serv, typeof(OpcRcw.Da.IOPCServer));
                            // The pointer from GetComInterfaceForObject carries a reference that
                            // ReleaseInstance later gives back. The dictionary is what lets
                            // shutdown and demo expiry find it. Adding the same Server twice
                            // cannot happen, because each call makes a new one.
                            ServerList.Add(serv, ppvObject);
                        }
                        catch (Exception ex)
                        {
                            logger.WriteError("An error occurred initializing the COM Client Driver: " + ex.ToString());

                            // return an error.
                            Marshal.ThrowExceptionForHR(CONNECT_E_NOCONNECTION);
                        }
                    }
                    else
                        // indicate that the interface is not supported.
                        Marshal.ThrowExceptionForHR(E_NOINTERFACE);
                }

                logger.WriteMethodLog(false, "CreateInstance(IntPtr pUnkOuter, ref Guid riid,out IntPtr ppvObject)");
                // The throttle clock is set only on success. Every failure path throws before this
                // line, so a rejected or failed connection does not delay the next one.
                m_lastconnecttime = System.DateTime.Now;
                return 0;
            }
        }
        /// <summary>
        /// The Server raises this when it shuts down. The handler is detached and the entry removed
        /// before the release, so the Server is not released a second time later. If the server is
        /// missing from the list, the indexer throws KeyNotFoundException.
        /// </summary>
        private void Serv_ServerShutdown(Server server)
        {
            // remove it from the list
            IntPtr ptr = ServerList[server];

            server.ServerShutdown -= Serv_ServerShutdown;
            ServerList.Remove(server);
            ReleaseInstance(ref server, ref ptr);
        }

        /// <summary>
        /// Locks the server.
        /// </summary>
        /// <param name="lockIt">If true, indicates that to lock the server.</param>
        /// <returns>Always 0.</returns>
        public int LockServer(bool lockIt)
        {
            // the server doesn't need to be locked.
            return 0;
        }
        /// <summary>
        /// The release order is Dispose, then drop the managed reference, then release the
        /// interface pointer, then collect. That order frees the managed object and its children
        /// even though the COM proxy still holds references of its own.
        /// </summary>
        private void ReleaseInstance(ref Server server, ref IntPtr ptr)
        {
            //COM Object connections are actually Com Object Proxies
            // When the server is disposed, the actual object is released from 
            // memory, however, the COM Proxy will still have a reference.
            server.Dispose(); // This releases the object and all its children
            server = null; // release the reference from managed code.
            // Each pointer must be released exactly once. A second release of the same pointer
            // would over-release the COM object.
            int referenceCount = Marshal.Release(ptr); //release the reference to the managed COM proxy
            System.GC.Collect(); // this will release unmanaged resources retained by managed objects that have already been destroyed.
            
        }

        private static MyClassFactory s_inprocess;

        /// <summary>
        /// The factory behind the servers that in-process clients make by ProgID without COM: made once with the
        /// server's own class id, so that the licensing starts as it does for the COM host.
        /// </summary>
        internal static MyClassFactory InProcess(string[] args)
        {
            lock (typeof(MyClassFactory))
                return s_inprocess ?? (s_inprocess = new MyClassFactory(args));
        }

        /// <summary>Refuses a new server once the demo has expired, as CreateInstance does.</summary>
        internal void ThrowIfNotLicensed()
        {
            if (LicenseExpired)
            {
                Debugging.LogTrace.WriteError("The license has expired for the OPC Expert Classic Server. To continue using the server, please contact Fabrikam Automation Group");
                Marshal.ThrowExceptionForHR(CLASS_E_NOTLICENSED);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {

        }

        #endregion
    }
}
