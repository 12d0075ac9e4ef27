// Stand-in for the OPC Core Components runtime-callable wrappers (OpcComRcw.dll), namespace OpcRcw.Da: the Data Access
// COM interfaces, enumerations and component categories that the project calls.
using System;
using System.Runtime.InteropServices;
using OpcRcw.Comn;

namespace OpcRcw.Da
{
    public enum OPCNAMESPACETYPE { OPC_NS_HIERARCHIAL = 1, OPC_NS_FLAT = 2 }
    public enum OPCBROWSETYPE { OPC_BRANCH = 1, OPC_LEAF = 2, OPC_FLAT = 3 }
    public enum OPCBROWSEDIRECTION { OPC_BROWSE_UP = 1, OPC_BROWSE_DOWN = 2, OPC_BROWSE_TO = 3 }
    public enum OPCACCESSRIGHTS { OPC_READABLE = 1, OPC_WRITEABLE = 2, OPC_READWRITEABLE = 3 }

    /// <summary>The component category of Data Access 1.0 servers.</summary>
    [ComImport, Guid("63D5F430-CFE4-11d1-B2C8-0060083BA1FB")]
    public class CATID_OPCDAServer10 { }

    /// <summary>The component category of Data Access 2.0 servers.</summary>
    [ComImport, Guid("63D5F432-CFE4-11d1-B2C8-0060083BA1FB")]
    public class CATID_OPCDAServer20 { }

    /// <summary>The component category of Data Access 3.0 servers.</summary>
    [ComImport, Guid("CC603642-66D7-48f1-B69A-B625E73652D7")]
    public class CATID_OPCDAServer30 { }

    /// <summary>The main interface of a Data Access server object, by which a class factory hands the server out.</summary>
    [ComImport, Guid("39c13a4d-011e-11d0-9675-0020afd8adb3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOPCServer
    {
    }

    /// <summary>Browses the address space of a Data Access 2.0 server.</summary>
    [ComImport, Guid("39c13a4f-011e-11d0-9675-0020afd8adb3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOPCBrowseServerAddressSpace
    {
        void QueryOrganization(out OPCNAMESPACETYPE pNameSpaceType);
        void ChangeBrowsePosition(OPCBROWSEDIRECTION dwBrowseDirection, [MarshalAs(UnmanagedType.LPWStr)] string szString);
        void BrowseOPCItemIDs(OPCBROWSETYPE dwBrowseFilterType, [MarshalAs(UnmanagedType.LPWStr)] string szFilterCriteria,
                              short vtDataTypeFilter, int dwAccessRightsFilter, out IEnumString ppIEnumString);
        void GetItemID([MarshalAs(UnmanagedType.LPWStr)] string szItemDataID, [MarshalAs(UnmanagedType.LPWStr)] out string szItemID);
        void BrowseAccessPaths([MarshalAs(UnmanagedType.LPWStr)] string szItemID, out IEnumString pIEnumString);
    }
}
