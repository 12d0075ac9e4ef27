// Plain stand-in for the Excel interop assembly (Microsoft.Office.Interop.Excel). Excel is a host program and is not
// rebuilt: these are only the interfaces through which 017 (RTD server) and 051 (Excel server) talk to a running Excel,
// with the members they call. Excel itself implements them; without Excel, 051's Marshal.GetActiveObject fails and its
// Excel server reports that Excel is not running.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Implemented by a real-time-data server that Excel loads.</summary>
    public interface IRtdServer
    {
        int ServerStart(IRTDUpdateEvent callbackObject);
        object ConnectData(int topicId, ref Array strings, ref bool getNewValues);
        Array RefreshData(ref int topicCount);
        void DisconnectData(int topicId);
        int Heartbeat();
        void ServerTerminate();
    }

    /// <summary>Excel's callback to a real-time-data server.</summary>
    public interface IRTDUpdateEvent
    {
        void UpdateNotify();
        int HeartbeatInterval { get; set; }
        void Disconnect();
    }

    public interface _Application
    {
        object ActiveSheet { get; }
        Workbooks Workbooks { get; }
        bool Visible { get; set; }
        bool EnableEvents { get; set; }
    }

    public interface Application : _Application
    {
    }

    public interface Workbooks : IEnumerable
    {
        int Count { get; }
    }

    public delegate void WorkbookEvents_BeforeCloseEventHandler(ref bool Cancel);

    public interface Workbook
    {
        string Name { get; }
        Sheets Sheets { get; }
        Names Names { get; }
        void RefreshAll();
        event WorkbookEvents_BeforeCloseEventHandler BeforeClose;
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
    }

    public delegate void DocEvents_ChangeEventHandler(Range Target);

    public interface _Worksheet
    {
        string Name { get; }
        Range Cells { get; }
        Range UsedRange { get; }
        Range this[object Cell1, object Cell2 = null] { get; }
        Range get_Range(object Cell1, object Cell2 = null);
    }

    public interface Worksheet : _Worksheet
    {
        event DocEvents_ChangeEventHandler Change;
    }

    public interface Range : IEnumerable
    {
        object this[object RowIndex, object ColumnIndex = null] { get; }
        int Row { get; }
        int Column { get; }
        int Count { get; }
        object Value2 { get; set; }
        object Name { get; }
        Range Next { get; }
        Range get_Offset(object RowOffset, object ColumnOffset);
    }

    public interface Name
    {
        string Name { get; }
        string RefersTo { get; }
    }

    public interface Names
    {
        int Count { get; }
        Name Item(object Index, object IndexLocal = null, object RefersTo = null);
    }
}
