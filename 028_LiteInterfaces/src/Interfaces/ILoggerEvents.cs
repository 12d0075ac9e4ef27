namespace LiteInterfaces.Interfaces
{
    /// <summary>The level of one log line written through an <see cref="ILogger"/>.</summary>
    public enum ILoggerEvents
    {
        Info,
        Warning,
        Error,
    }
}
