using System.Collections.Generic;

namespace PlugIn.Interfaces
{
    /// <summary>
    /// A device whose methods are called through the device.
    /// </summary>
    public interface IMethods
    {
        List<object> CallMethod(IDeviceMethod themethod, List<object> inputarguments);
    }
}
