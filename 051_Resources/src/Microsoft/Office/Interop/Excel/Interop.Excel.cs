#if EMBEDDED_EXCEL_INTEROP // Excel's interop types come from stubs/Microsoft.Office.Interop.Excel
namespace Microsoft.Office.Interop.Excel
{
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Reflection;


    /// <summary>
    /// Names
    /// </summary>
    [TypeIdentifier]
    [ComImport()]
    [Guid("000208B8-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Names
    {

    // Methods:
        
        
        /// <summary>
        /// Index
        /// </summary>        
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(170)]
        Name Item([In, Optional, MarshalAs(UnmanagedType.Struct)] object Index, [In, Optional, MarshalAs(UnmanagedType.Struct)] object IndexLocal, [In, Optional, MarshalAs(UnmanagedType.Struct)] object RefersTo);
        
        /// <summary>
        /// Index
        /// </summary>        
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0)]
        Name _Default([In, Optional, MarshalAs(UnmanagedType.Struct)] object Index, [In, Optional, MarshalAs(UnmanagedType.Struct)] object IndexLocal, [In, Optional, MarshalAs(UnmanagedType.Struct)] object RefersTo);
        
    // Properties:
        
        
        /// <summary>
        /// Count
        /// </summary>        
        [DispId(118)]
        int Count
        {
            // Excel reports the number of defined names here; items are fetched through Item or
            // _Default, which share the same index arguments.
            [DispId(118)]
            get;
        }


    }

    /// <summary>
    /// Range
    /// </summary>
    [TypeIdentifier]
    [ComImport()]
    [Guid("00020846-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {

    // Methods:
        
        
        /// <summary>
        /// RowOffset
        /// ColumnOffset
        /// </summary>        
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(254)]
        Range get_Offset([In, Optional, MarshalAs(UnmanagedType.Struct)] object RowOffset, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnOffset);
        
        /// <summary>
        /// RangeValueDataType
        /// </summary>        
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(6)]
        object get_Value([In, Optional, MarshalAs(UnmanagedType.Struct)] object RangeValueDataType);
        
        /// <summary>
        /// RangeValueDataType
        /// p1
        /// </summary>        
        [DispId(6)]
        void set_Value([In, Optional, MarshalAs(UnmanagedType.Struct)] object RangeValueDataType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object p1);
        
    // Properties:
        
        
        /// <summary>
        /// RowIndex
        /// ColumnIndex
        /// </summary>        
        [IndexerName("_Default")]
        [DispId(0)]
        object this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object RowIndex, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnIndex]
        {
            // DispId 0 is the default member, so late-bound callers reach the same cell through
            // Range[row, column] or the plain default property.
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            // The setter also passes through the default member and takes its value as a VARIANT,
            // so any boxed type can be written.
            [DispId(0)]
            [param: In, Optional]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }

        /// <summary>
        /// Name
        /// </summary>        
        [DispId(110)]
        object Name
        {
            // Name is typed as object because COM returns a VARIANT here, not a BSTR; callers must
            // cast the result.
            [DispId(110)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(110)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
        
        /// <summary>
        /// Column
        /// </summary>        
        [DispId(240)]
        int Column
        {
            [DispId(240)]
            get;
        }
        
        /// <summary>
        /// Count
        /// </summary>        
        [DispId(118)]
        int Count
        {
            // Count is the number of cells in the range, not the number of rows.
            [DispId(118)]
            get;
        }
        
        /// <summary>
        /// Next
        /// </summary>        
        [DispId(502)]
        Range Next
        {
            // Next returns the neighbouring cell as a new Range, so walking cells this way creates
            // one COM object per step.
            [DispId(502)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Row
        /// </summary>        
        [DispId(257)]
        int Row
        {
            [DispId(257)]
            get;
        }

    }

    /// <summary>
    /// Sheets
    /// </summary>
    [TypeIdentifier]
    [ComImport()]
    [Guid("000208D7-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Sheets : IEnumerable
    {

    // Methods:
        
        
        /// <summary>
        /// </summary>        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        new System.Collections.IEnumerator GetEnumerator();

    }

    /// <summary>
    /// The TypeIdentifier ties this delegate to the Excel type library by GUID, so it must keep
    /// this exact name and signature for type equivalence.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.WorkbookEvents_BeforeCloseEventHandler")]
    public delegate void WorkbookEvents_BeforeCloseEventHandler([In, Out] ref bool Cancel);

    /// <summary>
    /// Workbooks only exposes enumeration, through the DispId -4 enumerator that
    /// EnumeratorToEnumVariantMarshaler turns into an IEnumerator.
    /// </summary>
    [TypeIdentifier]
    [ComImport()]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Workbooks : IEnumerable
    {

    // Methods:


        /// <summary>
        /// </summary>        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        new System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// _Application
    /// </summary>
    [TypeIdentifier]
    [ComImport()]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    public interface _Application
    {

    // Properties:
        /// <summary>
        /// ActiveSheet
        /// </summary>        
        [DispId(307)]
        object ActiveSheet
        {
            // ActiveSheet comes back as IDispatch; callers cast it to _Worksheet before using
            // Cells or Range.
            [DispId(307)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        /// <summary>
        /// Workbooks
        /// </summary>        
        [DispId(572)]
        Workbooks Workbooks
        {
            [DispId(572)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// {Name}
        /// </summary>        
        [DispId(0)]
        string _Default
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Visible
        /// </summary>        
        [DispId(558)]
        bool Visible
        {
            // LCIDConversion(0) means the first COM argument is the locale id, which the runtime
            // fills in itself.
            [DispId(558)]
            [LCIDConversion(0)]
            get;
            [LCIDConversion(0)]
            [param: In]
            [DispId(558)]
            set;
        }

        /// <summary>
        /// EnableEvents
        /// </summary>        
        [DispId(1212)]
        bool EnableEvents
        {
            [DispId(1212)]
            get;
            // Turning EnableEvents off stops Excel raising workbook events such as BeforeClose
            // while the add-in changes cells.
            [DispId(1212)]
            [param: In]
            set;
        }

    }

    /// <summary>
    /// _Worksheet
    /// </summary>
    [TypeIdentifier]
    [ComImport()]
    [Guid("000208D8-0000-0000-C000-000000000046")]
    public interface _Worksheet
    {

    // Properties:
        
        /// <summary>
        /// Name
        /// </summary>        
        [DispId(110)]
        string Name
        {
            [DispId(110)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(110)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Cells
        /// </summary>        
        [DispId(238)]
        Range Cells
        {
            [DispId(238)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Cell1
        /// Cell2
        /// </summary>        
        [IndexerName("Range")]
        [DispId(197)]
        Range this[[In, MarshalAs(UnmanagedType.Struct)] object Cell1, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Cell2]
        {
            // This indexer is Excel's Range property; Cell2 is optional, so one argument names a
            // single address or a named range.
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(197)]
            get;
        }

        /// <summary>
        /// Used Range
        /// </summary>        
        [DispId(412)]
        Range UsedRange
        {
            // UsedRange covers only cells that were ever used, so an empty sheet still returns a
            // range, not null.
            [LCIDConversion(0)]
            [DispId(412)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

    }
}

#endif
namespace NetFwTypeLib
{

using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Reflection;


    /// <summary>
    /// These profile values are bit flags, so a mask from CurrentProfileTypes can be tested against
    /// each profile.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_PROFILE_TYPE2_")]
    public enum NET_FW_PROFILE_TYPE2_
    {
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4,
        /// <summary>
        /// ALL is int.MaxValue, meaning every bit is set, not only the three defined profiles.
        /// </summary>
        NET_FW_PROFILE2_ALL = 2147483647,
    }

    [TypeIdentifier]
    [ComImport()]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    public interface INetFwPolicy2
    {

    // Properties:
        
        [DispId(1)]
        int CurrentProfileTypes
        {
            // This returns a bitmask of the active profiles, for example 2 | 4 = 6 when the
            // private and public profiles are both active.
            [DispId(1)]
            get;
        }

        /// <summary>
        /// Index with a single profile value, because the firewall state is stored per profile.
        /// </summary>
        [IndexerName("FirewallEnabled")]
        [DispId(2)]
        bool this[[In] NET_FW_PROFILE_TYPE2_ profileType]
        {
            [DispId(2)]
            get;
            [DispId(2)]
            [param: In]
            set;
        }

    }
}
