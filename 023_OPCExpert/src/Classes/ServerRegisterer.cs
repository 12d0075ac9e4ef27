#region Using directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

using OpcRcw.Comn;
using System.IO;
using System.Diagnostics;

using OpcRcw.Da;
using Microsoft.Win32;
using System.Windows.Forms;


#endregion

namespace OPCExpert.Classes
{
    class ServerRegisterer
    {
        #region Public Fields

        public static readonly Guid CATID_DotNetOpcServers = new Guid("E633C3F5-7692-476c-9A35-8BEE25E5BA11");
        public static readonly Guid CATID_RegisteredDotNetOpcServers = new Guid("899A3075-F94E-4695-9DF8-0ED25B02BD22");
        public static readonly Guid CATID_DotNetOpcServerWrappers = new Guid("132B3E2B-0E92-4816-972B-E42AA9532533");
        #endregion

        #region Protected Fields

        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        public static readonly Guid CLSID_StdComponentCategoriesMgr = new Guid("0002E005-0000-0000-C000-000000000046");

        private DotNetOpcServer ServerAssembly;
        private DotNetOpcServerWrapper ServerWrapper;
        #endregion
        #region Private Methods
        // These are key for performance combined registration using
        // the CoCreateInstanceEx API

        private const UInt32 CLSCTX_INPROC_SERVER = 0x1;
        private const UInt32 CLSCTX_LOCAL_SERVER = 0x4;

        [DllImport("ole32.dll")]
        private static extern void CoCreateInstanceEx(
            ref Guid clsid,
            [MarshalAs(UnmanagedType.IUnknown)]object punkOuter,
            UInt32 dwClsCtx,
            [In]ref COSERVERINFO pServerInfo,
            UInt32 dwCount,
            [In, Out]MULTI_QI[] pResults);

        #endregion
        #region registry editing calls

        /// <summary>
        /// The order matters: CombineAndRegister reads ServerAssembly and ServerWrapper, which only
        /// the two earlier calls set. Calling it first throws a NullReferenceException.
        /// </summary>
        public void Register()
        {
            // Register our .NET Assembly as a .NET OpcServer
            // This gives it a class ID and declares it 
            // a .NET OpcServer
            RegisterNetServerAssembly();

            // Register our wrapper EXE as a .NET OpcServer Wrapper
            // Which is wrapping our .NET OpcServer Assembly, actually does the work
            System.Guid wrapperclsid = new System.Guid("{1437DC7F-D66E-4AA3-BA79-2CD0A4A6F344}");
            RegisterWrapper(wrapperclsid);

            // Combine the two and register so their is a marguee server based on our .NET technology
            System.Guid combinedclsid = new System.Guid("{D1347DFA-835D-4323-9713-57AC904440F2}");
            CombineAndRegister(combinedclsid);
        }

        public void RegisterNetServerAssembly()
        {
            // This uses the working directory, not the executable's folder, so Expert Server.dll
            // must sit in whatever directory the tool was started from.
            string exePath = System.IO.Directory.GetCurrentDirectory();
            DotNetOpcServer.RegisterAssembly(exePath + "\\Expert Server.dll");

            ServerAssembly = new DotNetOpcServer(new System.Guid("2B7550EB-E9F9-422e-89B1-B2E2CE9C3748"));
        }



        public static List<Type> RegisterComTypes(string filePath)
        {
            // attempt to load the assembly.
            Assembly assembly = Assembly.LoadFrom(filePath);
            VerifyCodebase(assembly, filePath);

            RegistrationServices services = new RegistrationServices();

            // get the types being registered.
            List<Type> typesRegistered = new List<Type>(services.GetRegistrableTypesInAssembly(assembly));

            // An assembly with no registrable types returns an empty list and leaves the registry
            // untouched.
            if (typesRegistered.Count > 0)
            {
                // this call needs to be done to support the minor version field. 
                // this call will refresh the registrations that reference the codebase
                // because the registration utility "Regasm" will not replace existing
                // codebase entries if they are different.
                if (!services.UnregisterAssembly(assembly))
                {
                    throw new ApplicationException("Unregister COM Types Failed.");
                }

                // register the types.
                if (!services.RegisterAssembly(assembly, AssemblyRegistrationFlags.SetCodeBase))
                {
                    throw new ApplicationException("Register COM Types Failed.");
                }
            }

            return typesRegistered;
        }

        private void btn_regserver_Click(System.Object sender, System.EventArgs e)
        {
            // Register the .NET OpcServer
            RegisterNetServerAssembly();
        }


        /// <summary>
        /// Ensures the specified assembly is loaded from the specified path.
        /// </summary>
        private static void VerifyCodebase(Assembly assembly, string filepath)
        {
            string codebase1 = assembly.CodeBase.ToLower();
            string codebase2 = filepath.Replace('\\', '/').Replace("//", "/").ToLower();

            if (!codebase2.StartsWith("file:///"))
            {
                codebase2 = "file:///" + codebase2;
            }

            if (codebase1 != codebase2)
            {
                throw new ApplicationException(String.Format("Duplicate assembly loaded. You need to restart the configuration tool.\r\n{0}\r\n{1}", codebase1, codebase2));
            }
        }

        public static void RegisterClassInCategory(Guid clsid, Guid catid, string description)
        {
            OpcRcw.Comn.ICatRegister manager = (OpcRcw.Comn.ICatRegister)CreateInstance(CLSID_StdComponentCategoriesMgr);

            try
            {
                string desc = null;

                // check if category exists - this will throw exception if the category is not registered.
                try
                {
                    ((OpcRcw.Comn.ICatInformation)(object)manager).GetCategoryDesc(catid, 0, out desc);
                }
                catch (Exception e)
                {
                    // use the supplied description.
                    desc = description;

                    // fall back to a known description for the standard categories.
                    if (String.IsNullOrEmpty(desc))
                    {
                        // Only the DA 2.0 and 3.0 categories have fallback text. Any other missing
                        // category with no description throws, and the class is not filed.
                        if (catid == typeof(OpcRcw.Da.CATID_OPCDAServer30).GUID)
                        {
                            desc = "OPC Data Access Servers Version 3.0";
                        }
                        else if (catid == typeof(OpcRcw.Da.CATID_OPCDAServer20).GUID)
                        {
                            desc = "OPC Data Access Servers Version 2.0";
                        }
                        else
                        {
                            throw new ApplicationException("No description for category available", e);
                        }
                    }

                    // register a new category.
                    CATEGORYINFO info = new CATEGORYINFO();

                    info.catid = catid;
                    // An LCID of 0 is the neutral locale, matching the lookup above.
                    info.lcid = 0;
                    info.szDescription = desc;

                    manager.RegisterCategories(1, new CATEGORYINFO[] { info });
                }


                // register the class in the category.
                manager.RegisterClassImplCategories(clsid, 1, new Guid[] { catid });
            }
            finally
            {
                ReleaseServer(manager);
            }
        }

        public static void ReleaseServer(object server)
        {
            if (server != null)
            {
                // ReleaseComObject throws ArgumentException for objects that are not runtime
                // callable wrappers, so managed objects are skipped.
                if (server.GetType().IsCOMObject)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(server);
                }
            }
        }
        /// <summary>
        /// Creates a local instance of a COM object.
        /// </summary>
        public static object CreateInstance(System.Guid clsid)
        {
            // need to create the object using CoCreateInstanceEx so
            // the QI for IUnknown never fails.
            COSERVERINFO info;

            info = new COSERVERINFO();
            info.pwszName = null;
            info.pAuthInfo = IntPtr.Zero;
            info.dwReserved1 = 0;
            info.dwReserved2 = 0;

            // pin the memory buffer with the QI interface ids.
            GCHandle hQIArray = GCHandle.Alloc(IID_IUnknown, GCHandleType.Pinned);
            MULTI_QI[] QIs = new MULTI_QI[1];
            QIs[0].iid = hQIArray.AddrOfPinnedObject();
            QIs[0].pItf = null;
            QIs[0].hr = 0;

            // create the in-process or local server.
            try
            {
                // Allowing both contexts lets either an in-process DLL or a local EXE satisfy the
                // request. A null server name means the local machine. The import returns void, so
                // a failed creation shows only as a null pItf.
                CoCreateInstanceEx(ref clsid, null, CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER, ref info, (UInt32)QIs.Length, QIs);
            }
            finally
            {
                hQIArray.Free();
            }

            // return the local machine object.
            return QIs[0].pItf;
        }

        public void UnregisterNetAssembly()
        {
            string exePath = System.IO.Directory.GetCurrentDirectory();
            DotNetOpcServer.UnregisterAssembly(exePath + "\\Expert Server.dll");
        }
        public static void UnregisterClassInCategory(Guid clsid, Guid catid)
        {
            // unregister the class in the category.
            OpcRcw.Comn.ICatRegister manager = (OpcRcw.Comn.ICatRegister)CreateInstance(CLSID_StdComponentCategoriesMgr);

            try
            {
                manager.UnRegisterClassImplCategories(clsid, 1, new Guid[] { catid });
            }
            finally
            {
                ReleaseServer(manager);
            }
        }

        public static List<Type> UnregisterComTypes(string filePath)
        {
            // attempt to load the assembly.
            Assembly assembly = Assembly.LoadFrom(filePath);
            VerifyCodebase(assembly, filePath);

            // unregister the assembly.
            RegistrationServices services = new RegistrationServices();
            // The list is taken before unregistering, and unlike registration, unregistration runs
            // even when the list is empty.
            List<Type> typesUnregistered = new List<Type>(services.GetRegistrableTypesInAssembly(assembly));

            if (!services.UnregisterAssembly(assembly))
            {
                throw new ApplicationException("Unregister COM Types Failed.");
            }

            // return the types being unregistered.
            return typesUnregistered;
        }
        private void btn_UnReg_Click(System.Object sender, System.EventArgs e)
        {
            UnregisterNetAssembly();
        }

        private void RegisterWrapper(System.Guid clsid)
        {
            Process psi = new Process();
            psi.StartInfo.UseShellExecute = false;
            psi.StartInfo.RedirectStandardOutput = true;
            // A bare file name is resolved by the process search rules, not relative to the
            // directory used for the DLL.
            psi.StartInfo.FileName = "OpcDaWrapper.exe";
            psi.StartInfo.Arguments = "/RegServer";
            psi.Start();
            // The output is read to the end before WaitForExit, so a child that fills the
            // redirected pipe cannot block while we wait on it.
            string output = psi.StandardOutput.ReadToEnd();
            psi.WaitForExit();
            // This is assigned whether or not the wrapper's /RegServer run succeeded.
            ServerWrapper = new DotNetOpcServerWrapper(clsid);
        }
        /// <summary>
        /// The steps run in order because the category subkeys and the ProgId are read from the
        /// CLSID key, which the last step deletes. Each step ignores its own failure, so a missing
        /// key does not stop the rest.
        /// </summary>
        public void UnRegisterWrapper(System.Guid clsid)
        {
            // delete any category information.
            {
                // The doubled braces emit literal braces around the GUID's default dashed form, as
                // the registry stores it.
                string keypath = String.Format("CLSID\\{{{0}}}\\Implemented Categories", clsid);
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(keypath);

                if (key != null)
                {
                    try
                    {
                        string[] catids = key.GetSubKeyNames();

                        foreach (string catid in catids)
                        {
                            try
                            {
                                // This strips the braces from a subkey name like "{…}" before
                                // parsing it as a GUID.
                                UnregisterClassInCategory(clsid, new Guid(catid.Substring(1, catid.Length - 2)));
                            }
                            catch (Exception)
                            {
                                // ignore.
                            }
                        }
                    }
                    finally
                    {
                        key.Close();
                    }
                }
            }

            // delete the automation registrations.
            {
                string keypath = String.Format("CLSID\\{{{0}}}\\ProgId", clsid);
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(keypath);

                if (key != null)
                {
                    // The ProgId key's default value holds the ProgId name.
                    string progid = key.GetValue(null) as string;
                    key.Close();

                    if (!String.IsNullOrEmpty(progid))
                    {
                        try
                        {
                            Registry.ClassesRoot.DeleteSubKeyTree(progid);
                        }
                        catch (Exception)
                        {
                            // ignore.
                        }
                    }
                }
            }

            // delete the CLSID registrations.
            {
                try
                {
                    Registry.ClassesRoot.DeleteSubKeyTree(String.Format("CLSID\\{{{0}}}", clsid));
                }
                catch (Exception)
                {
                    // ignore.
                }
            }
        }
        private void CombineAndRegister(System.Guid clsid)
        {
            RegisteredDotNetOpcServer combinedServer = new RegisteredDotNetOpcServer(ServerWrapper.Clsid);
            combinedServer.ServerClsid = ServerAssembly.Clsid;
            combinedServer.WrapperClsid = ServerWrapper.Clsid;
            combinedServer.Clsid = clsid;
            combinedServer.ProgId = "OpcExpert.DA.Server";
            combinedServer.Description = "OPC Expert DA Server";
            // This replaces the assembly CLSID assigned above with the first class listed under
            // CATID_DotNetOpcServers, so the combined server points at whichever class that
            // enumeration returns first.
            combinedServer.ServerClsid = OpcRcw.Utils.EnumClassesInCategories(new Guid[] { CATID_DotNetOpcServers })[0];
            combinedServer.Register();
        }
        #endregion
    }
}
