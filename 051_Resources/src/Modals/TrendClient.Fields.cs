using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Nevron.Chart.WinForm;
using Nevron.Chart.Windows;

namespace Resources.Modals
{
    /// <summary>
    /// The state of the trend window that the other pieces share: the charts and their lines,
    /// the time window, the zoom and scroll state, the timers and threads, and the progress bars.
    /// </summary>
    public partial class TrendClient
    {
        // Charts and lines.
        private List<ChartTrend> MainList = new List<ChartTrend>();
        private Dictionary<string, TrendValue> ItemsAdded = new Dictionary<string, TrendValue>();
        private Dictionary<string, EItem> InputItems = new Dictionary<string, EItem>();
        private List<Resource> m_Resources = new List<Resource>();
        private ChartTrend CurrentSelectedChart = new ChartTrend(null, null, null, -1);
        private TrendValue CurrentSelectedTrend;
        private List<DataGridViewRow> preselectedrows = new List<DataGridViewRow>();
        private Random rdn = new Random();
        private Color TrendBackColor;
        private Size LastSize;
        // Line width, charts shown per page, axis offset (percent) and chart padding.
        private int iSize = 1;
        private int iDefaultPerPage = 4;
        private int Offset = 5;
        private int PaddingLeft = 2;
        private int PaddingTop = 2;
        private int PaddingRight = 2;
        private int PaddingBottom = 2;
        private string sUAExpertSeperator = "->";

        // The time window.
        private DateTime m_StartTime;
        private DateTime m_EndTime;
        private DateTime SetEndTime;
        private DateTime PollStartTime = DateTime.Now;
        private DateTime _Lastknowntime;
        private long m_WindowLength;
        private bool m_StickToRightSide = true;
        private bool bShowDate = true;
        private bool bUselocaltime = true;

        // Zoom, scroll and mouse state.
        private NDataZoomTool m_DataZoomTool;
        private NAxisScrollTool m_AxisScrollTool;
        private bool BZooming = false;
        private int Begin;
        private int End;
        private bool startDrag = false;
        private bool bMouseDown = false;
        private bool bScrolling = false;
        private bool bScrollSleeping = false;

        // Updates and history requests.
        private bool bLive = false;
        private bool bFirstUpdate = false;
        private bool bUserEdit = false;
        private bool bRequestNewData = false;
        private bool bUserRequestNewData = false;
        private bool bFoundHistoricalData = false;
        private int iUpdateTimer = 1000;
        private int iFastestUpdateRate = 1000;
        private System.Threading.Timer DisplayTimer;
        private System.Threading.Timer ReadTimer;
        private Thread _RemoveDataThread;
        private object RequestDataTimerLock = new object();
        private object ReferenceLock = new object();
        private CustomProgressBar pProgressBar = new CustomProgressBar();
        private CustomProgressBar pStartBar;

        /// <summary>
        /// The key the owner keeps this window under; delFormDeleted hands it back when the
        /// window goes.
        /// </summary>
        public int pKey;
        public delvoidint delFormDeleted;
    }
}
