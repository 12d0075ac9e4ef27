using Opc.Ua;
using PlugIn;
using System.Windows.Forms;

namespace DirectBridgeServer
{
    /// <summary>
    /// Performance statistics of running process
    /// </summary>
    public enum PerformanceItems
    {
        /// <summary>
        /// Get average CPU usage
        /// </summary>
        CPUUsage,
        /// <summary>
        /// Current memory allocated
        /// </summary>
        MemoryMBytes,
        Unknown
    }
}
