namespace PerformanceMonitor
{
    /// <summary>
    /// How an item turns the samples of its counter over the duration period into one value;
    /// Description gives the counter's help text.
    /// </summary>
    public enum DAggregate
    {
        Value,
        Average,
        Maximum,
        Minimum,
        Samples,
        StandardDeviation,
        Description
    }
}
