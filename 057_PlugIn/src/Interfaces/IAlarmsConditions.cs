using System;

namespace PlugIn.Interfaces
{
    /// <summary>
    /// A device that reports alarms and conditions.
    /// </summary>
    public interface IAlarmsConditions
    {
        event Action<IDeviceChild> AlarmConditionUpdate;
        void SubscribeToEvents(IDeviceChild monitoredItem, bool unsubscribe);
    }

    /// <summary>
    /// An alarm area whose value is its condition.
    /// </summary>
    public interface IAreaFolder
    {
        ItemProperties GetValue();
    }
}
