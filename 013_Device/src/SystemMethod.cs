using PlugIn;

namespace Device
{
    /// <summary>
    /// Marks the host's own methods (calculation add/edit/remove, server settings): the wrapper
    /// calls them itself instead of passing them to the plug-in.
    /// </summary>
    public interface SystemMethod : IDeviceMethod
    {
    }

    /// <summary>
    /// The parts of a method's attribute ids that tell input from output arguments.
    /// </summary>
    public enum AttributeType
    {
        InputArgument,
        OutputArgument
    }
}
