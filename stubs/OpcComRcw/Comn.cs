// Stand-in for the OPC Core Components runtime-callable wrappers (OpcComRcw.dll), namespaces OpcRcw.Comn and OpcRcw:
// the COM interfaces and structures of the common OPC definitions and component categories that the project calls,
// and the helper that lists the classes registered in component categories.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace OpcRcw.Comn
{
    /// <summary>A string enumerator (COM IEnumString).</summary>
    [ComImport, Guid("00000101-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumString
    {
        [PreserveSig]
        int RemoteNext([MarshalAs(UnmanagedType.I4)] int celt,
                       [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 0)] string[] rgelt,
                       [Out, MarshalAs(UnmanagedType.I4)] out int pceltFetched);
        void Skip([MarshalAs(UnmanagedType.I4)] int celt);
        void Reset();
        void Clone(out IEnumString ppenum);
    }

    /// <summary>A component category description.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CATEGORYINFO
    {
        public Guid catid;
        public int lcid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 127)]
        public string szDescription;
    }

    /// <summary>Registers component categories and the classes in them.</summary>
    [ComImport, Guid("0002E012-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICatRegister
    {
        void RegisterCategories(int cCategories, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] CATEGORYINFO[] rgCategoryInfo);
        void UnRegisterCategories(int cCategories, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Guid[] rgcatid);
        void RegisterClassImplCategories([MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, int cCategories, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[] rgcatid);
        void UnRegisterClassImplCategories([MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, int cCategories, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[] rgcatid);
        void RegisterClassReqCategories([MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, int cCategories, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[] rgcatid);
        void UnRegisterClassReqCategories([MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, int cCategories, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[] rgcatid);
    }

    /// <summary>Reads component category descriptions.</summary>
    [ComImport, Guid("0002E013-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICatInformation
    {
        void EnumCategories(int lcid, [MarshalAs(UnmanagedType.Interface)] out object ppenumCategoryInfo);
        void GetCategoryDesc([MarshalAs(UnmanagedType.LPStruct)] Guid rcatid, int lcid, [MarshalAs(UnmanagedType.LPWStr)] out string pszDesc);
    }

    /// <summary>Receives the shutdown request of a server.</summary>
    [ComImport, Guid("F31DFDE1-07B6-11d2-B2D8-0060083BA1FB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOPCShutdown
    {
        void ShutdownRequest([MarshalAs(UnmanagedType.LPWStr)] string szReason);
    }
}

namespace OpcRcw
{
    /// <summary>Helpers over the registry of COM classes.</summary>
    public static class Utils
    {
        /// <summary>The CLSIDs registered under HKEY_CLASSES_ROOT\CLSID that implement any of the categories.</summary>
        public static Guid[] EnumClassesInCategories(Guid[] categories)
        {
            List<Guid> clsids = new List<Guid>();
            using (RegistryKey root = Registry.ClassesRoot.OpenSubKey("CLSID"))
            {
                if (root == null) return clsids.ToArray();
                foreach (string name in root.GetSubKeyNames())
                {
                    if (!Guid.TryParse(name, out Guid clsid)) continue;
                    using (RegistryKey implemented = root.OpenSubKey(name + "\\Implemented Categories"))
                    {
                        if (implemented == null) continue;
                        foreach (string cat in implemented.GetSubKeyNames())
                        {
                            if (Guid.TryParse(cat, out Guid catid) && Array.IndexOf(categories ?? new Guid[0], catid) >= 0)
                            {
                                clsids.Add(clsid);
                                break;
                            }
                        }
                    }
                }
            }
            return clsids.ToArray();
        }
    }
}
