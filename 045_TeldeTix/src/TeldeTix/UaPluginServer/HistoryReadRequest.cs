namespace TeldeTix.UaPluginServer
{
    /// <summary>
    /// The state of a history read that a session keeps under a continuation point
    /// (Session.SaveHistoryContinuationPoint); PluginNodeManager restores it by that point.
    /// </summary>
    public class HistoryReadRequest
    {
    }
}
