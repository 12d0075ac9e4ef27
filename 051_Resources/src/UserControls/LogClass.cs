/*
 * Log severity levels in ascending order, and log categories where Any takes -1, outside 0–3.
 */
namespace Resources.UserControls
{
    internal enum LogLevel
    {
        Low = 0,
        Medium = 1,
        High = 2,
    }


    internal enum LogFilter
    {
        Any = -1,
        TreeView = 0,
        Functions = 1,
        Parsing = 2,
        Events = 3,
    }
}
