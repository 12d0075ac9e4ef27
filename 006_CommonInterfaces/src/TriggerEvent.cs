using System;

namespace CommonInterfaces
{
    /// <summary>
    /// Numeric values follow declaration order; append new members to keep stored values valid.
    /// </summary>
    [Serializable]
    public enum TriggerEvent
    {
        NoValueChange, ValueChange, ValueEqualTo, ValueOutOfRange, Disconnected,
        BadQuality, UncertainQuality, Good, 
    }
}
