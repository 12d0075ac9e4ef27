// Stand-in for the OPC Core Components runtime-callable wrappers (OpcComRcw.dll), namespace OpcRcw.Hda: the Historical
// Data Access browser interface and its enumerations that the project calls.
using System;
using System.Runtime.InteropServices;
using OpcRcw.Comn;

namespace OpcRcw.Hda
{
    public enum OPCHDA_BROWSETYPE { OPCHDA_BRANCH = 1, OPCHDA_LEAF = 2, OPCHDA_FLAT = 3, OPCHDA_ITEMS = 4 }
    public enum OPCHDA_BROWSEDIRECTION { OPCHDA_BROWSE_UP = 1, OPCHDA_BROWSE_DOWN = 2, OPCHDA_BROWSE_DIRECT = 3 }

    /// <summary>Browses the address space of a Historical Data Access server.</summary>
    [ComImport, Guid("1F1217B1-DEE0-11d2-A5E5-000086339399"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOPCHDA_Browser
    {
        void GetEnum(OPCHDA_BROWSETYPE dwBrowseType, out IEnumString ppIEnumString);
        void ChangeBrowsePosition(OPCHDA_BROWSEDIRECTION dwBrowseDirection, [MarshalAs(UnmanagedType.LPWStr)] string szString);
        void GetItemID([MarshalAs(UnmanagedType.LPWStr)] string szNode, [MarshalAs(UnmanagedType.LPWStr)] out string pszItemID);
        void GetBranchPosition([MarshalAs(UnmanagedType.LPWStr)] out string pszBranchPos);
    }
}
