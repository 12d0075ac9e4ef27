/*
 * Declares a COM interop binding for querying component categories and the classes registered
 * under them, plus a flags enum recording which specifications a server supports. The enumeration
 * methods return their enumerators as plain object through out parameters, so they must be cast to
 * the matching enumerator interface before use.
 */
using System;
using System.Runtime.InteropServices;

namespace OPCExpert.Classes
{
    /// <summary>
    /// Because this is an IUnknown-based imported interface, each method maps to a vtable slot by
    /// declaration order, so the methods must not be reordered, removed or have others inserted.
    /// </summary>
    [ComImport, Guid("0002E013-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICatInformation
    {
        void EnumCategories(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] [In]int lcid,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out object ppenumCategoryInfo);

        /// <summary>
        /// Marshalling a Guid as LPStruct passes a pointer to it, which is how the native side
        /// receives a reference to a GUID.
        /// </summary>
        void GetCategoryDesc(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)] [In]Guid rcatid,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] [In]int lcid,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out String pszDesc);

        /// <summary>
        /// SizeParamIndex ties each array's marshalled length to the preceding count argument, so
        /// cImplemented must equal rgcatidImpl's length and cRequired must equal rgcatidReq's
        /// length; for example, one implemented category means passing 1 with a one-element array.
        /// </summary>
        void EnumClassesOfCategories(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] [In]int cImplemented,
            [In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0, ArraySubType = UnmanagedType.LPStruct)] Guid[] rgcatidImpl,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] [In]int cRequired,
            [In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2, ArraySubType = UnmanagedType.LPStruct)] Guid[] rgcatidReq,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out object ppenumClsid);

        /// <summary>
        /// With no return value declared, a failing HRESULT surfaces as an exception rather than as
        /// a result.
        /// </summary>
        void IsClassOfCategories(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)] [In]Guid rclsid,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] [In]int cImplemented,
            [In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1, ArraySubType = UnmanagedType.LPStruct)] Guid[] rgcatidImpl,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] [In]int cRequired,
            [In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3, ArraySubType = UnmanagedType.LPStruct)] Guid[] rgcatidReq);

        void EnumImplCategoriesOfClass(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)] [In]Guid rclsid,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out object ppenumCatid);

        void EnumReqCategoriesOfClass(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)] [In]Guid rclsid,
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out object ppenumCatid);
    }

    /// <summary>
    /// Each value is a distinct bit, so several can be combined; DA2 | DA3 gives 3, and None (0)
    /// means no bits are set.
    /// </summary>
    [FlagsAttribute]
    public enum Specifications
    {
        /// <summary>
        /// No supported specifications
        /// </summary>
        None = 0,
        /// <summary>
        /// Supports the Data Access 2.0 specification
        /// </summary>
        DA2 = 1,
        /// <summary>
        /// Supports the Data Access 3.0 specification
        /// </summary>
        DA3 = 2,
        /// <summary>
        /// Supports the Alarms and Events specification
        /// </summary>
        AE = 4,
        /// <summary>
        /// Supports the Historical Data Access specification
        /// </summary>
        HDA = 8
    }
}
