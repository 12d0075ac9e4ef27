namespace Resources.InterProcess
{
    /// <summary>
    /// Marks a section of the settings file (ExpertConfiguration).
    /// </summary>
    public interface IConfiguration
    {
    }
}
