namespace LiteInterfaces
{
    /// <summary>
    /// Marks a row of a native connection table (MIB_*ROW_OWNER_PID / _MODULE).
    /// </summary>
    public interface INetworkStatisticRow
    {
    }
}
